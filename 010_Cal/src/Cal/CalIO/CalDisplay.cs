using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// A display: the platform's ICalDisplay for the init object, made by the hardware factory of
	/// the running Bootstrapper, with its controls, 1D LUT, CMS and 3D LUT calls.
	/// </summary>
	public partial class CalDisplay : ICalHardware, IDynamicControlObject, IDisposable
	{
		/// <summary>
		/// Keys of the standard display controls.
		/// </summary>
		public const string RedGainKey = "RedGain";
		public const string GreenGainKey = "GreenGain";
		public const string BlueGainKey = "BlueGain";
		public const string RedCutKey = "RedCut";
		public const string GreenCutKey = "GreenCut";
		public const string BlueCutKey = "BlueCut";
		public const string MonitorID_Key = "MonitorID";
		public const string ShowID_Key = "ShowID";

		private ICalDisplay display;
		private bool controlsDirty;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler ControlsCommitted;

		internal CalDisplay(DisplayInitObject displayInit, bool isDevLicense)
		{
			InitedFrom = displayInit;
			IsDevLicense = isDevLicense;
			display = Bootstrapper.Instance.FactorySource.GetDisplay(displayInit);
			display.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
			AvailableControls = GetControls(this, displayInit.DisplayInfo.Controls);
			Controls = new DisplayControls(displayInit.DisplayInfo, display);
			Pattern3DLUT = new PatternAdaptive3D_Spline();
			Init_LUT_CMS();
		}

		/// <summary>
		/// Builds the grayscale LUT and the CMS controls from the display's active data points
		/// and CMS description.
		/// </summary>
		public void Init_LUT_CMS()
		{
			DatapointSetDescription[] active = InitedFrom.DisplayInfo.ActiveDatapoints;
			DataPoints = active != null && active.Length > 0 ? active[0] : null;
			DatapointSetDescription[] cube = InitedFrom.DisplayInfo.CubeDatapoints;
			NativeCubeDataPoints = cube != null && cube.Length > 0 ? cube[0] : null;
			AutoCalPoints = NativeCubeDataPoints != null ? new CubeLUT_Control_Virtual(NativeCubeDataPoints.DataPoint_8Bit_BitArray) : null;
			ActiveGrayscaleLUT = new GrayscaleLUT(this);
			CMS = new CMS_Controls(this, InitedFrom.DisplayInfo.CMS);
			OnPropertyChanged("ActiveGrayscaleLUT");
			OnPropertyChanged("CMS");
		}

		/// <summary>
		/// Whether the virtual LUT is in the pattern path.
		/// </summary>
		public bool IsVirtualLutEnabled { get; set; }
		public DatapointSetDescription NativeCubeDataPoints { get; private set; }

		public bool CacheSplineWrites { get { return InitedFrom.DisplayInfo.Setup.CacheSplineWrites; } }

		public DisplayControls Controls { get; private set; }
		private DatapointSetDescription dataPoints;
		/// <summary>
		/// The grayscale data points in use: a set given here sends its 8-bit mask to the device and
		/// rebuilds the LUT points and the controls' grayscale flags from it.
		/// </summary>
		public DatapointSetDescription DataPoints
		{
			get { return dataPoints; }
			internal set
			{
				dataPoints = value;
				if (value == null)
				{
					return;
				}
				display.GrayscaleBitmask = Utility.BitArrayToString(value.DataPoint_8Bit_BitArray);
				Controls.UpdateGrayscale(value.DataPoint_8Bit_BitArray);
				ActiveGrayscaleLUT?.SetNewLutPoints(value);
			}
		}
		public GrayscaleLUT ActiveGrayscaleLUT { get; private set; }
		public CMS_Controls CMS { get; private set; }
		/// <summary>
		/// The 3D LUT applied to the patterns shown on this display (unity until a virtual LUT is
		/// calibrated).
		/// </summary>
		public PatternAdaptive3D_Spline Pattern3DLUT { get; private set; }

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Builds the dynamic controls an owner offers from their XML descriptions, by their key.
		/// </summary>
		internal static Dictionary<string, DynamicControl> GetControls(IDynamicControlObject owner, DisplayControl_XML[] controls)
		{
			Dictionary<string, DynamicControl> result = new Dictionary<string, DynamicControl>();
			if (controls == null)
			{
				return result;
			}
			foreach (DisplayControl_XML control in controls)
			{
				DisplayControlTypes type;
				if (!Enum.TryParse(control.Type, true, out type))
				{
					type = DisplayControlTypes.Ranged;
				}
				switch (type)
				{
					case DisplayControlTypes.Ranged:
					case DisplayControlTypes.Numeric:
						result[control.Key] = new RangedDisplayControl(owner, control);
						break;
					case DisplayControlTypes.Bools:
						result[control.Key] = new BoolDisplayControl(owner, control);
						break;
					case DisplayControlTypes.Enums:
						result[control.Key] = new EnumDisplayControl(owner, control);
						break;
					case DisplayControlTypes.String:
						result[control.Key] = new TextDisplayControl(owner, control);
						break;
					case DisplayControlTypes.Button:
						result[control.Key] = new ButtonDisplayControl(owner, control);
						break;
					case DisplayControlTypes.Blank:
						result[control.Key] = new BlankDisplayControl(owner, control);
						break;
					default:
						result[control.Key] = new HiddenDisplayControl(owner, control);
						break;
				}
			}
			return result;
		}

		public DisplayInitObject InitedFrom { get; private set; }
		public bool IsDevLicense { get; private set; }
		public string Name { get { return display.Name; } }
		public Dictionary<string, DynamicControl> AvailableControls { get; private set; }

		public bool IsLicensed { get { return display.IsLicensed; } }
		public bool IsConnected { get { return display.IsConnected; } }
		public bool RequiresActivation { get { return display.RequiresActivation; } }
		public bool IsFastUpdate { get { return display.IsFastUpdate; } }
		public bool IsControlsDirty { get { return controlsDirty; } }

		public bool IsVideo
		{
			get { return display.IsVideoRange; }
			set { display.IsVideoRange = value; }
		}

		public bool InCalibrationMode
		{
			get { return display.CalibrationMode; }
			set
			{
				if (display.IsCalibrationModeDevice)
				{
					display.CalibrationMode = value;
				}
			}
		}

		#region Controls
		/// <summary>
		/// Key of the display's luminance (backlight) control.
		/// </summary>
		public string LuminanceControl { get { return display.Luminance; } }
		public double GetControlValue(string key) { return display.GetControlValue(key); }
		public string GetControlValuesList(string key) { return display.GetControlList(key); }
		public string GetControlTextValue(string key) { return display.GetControlString(key); }
		public bool ClearCache(string key) { return false; }

		public bool SetControlValue(string key, double value, bool immediate)
		{
			controlsDirty |= !immediate;
			return display.SetControl(key, value, immediate);
		}

		public bool SetControlStringValue(string key, string value, bool immediate)
		{
			controlsDirty |= !immediate;
			return display.SetControlString(key, value, immediate);
		}

		/// <summary>
		/// Sends the values held back by updates that were not immediate.
		/// </summary>
		public bool DoStandardUpdates()
		{
			return DoFullUpdates(false);
		}

		public bool DoFullUpdates(bool forceUpdate)
		{
			if (!controlsDirty && !forceUpdate)
			{
				return true;
			}
			bool committed = display.CommitUpdates();
			controlsDirty = false;
			ControlsCommitted?.Invoke(this, EventArgs.Empty);
			return committed;
		}

		public bool WriteToPersistentStorage() { return display.WriteToPersistentStorage(); }

		/// <summary>
		/// The display memory (preset) in use.
		/// </summary>
		public int MemoryID
		{
			get { return display.MemoryID; }
			set
			{
				display.MemoryID = value;
				Init_LUT_CMS();
			}
		}

		public bool CVT_File(string path) { return display.CVT_File(path); }
		public bool CGT_Post(string path) { return display.CGT_Post(path); }
		public bool CGT_Lut(string path) { return display.CGT_Lut(path); }
		public bool CGT_PreMatrixPost(string path) { return display.CGT_PreMatrixPost(path); }
		public bool CGT_ICC(string path) { return display.CGT_ICC(path); }
		#endregion

		#region Grayscale (1D LUT)
		public double GetRed(int level) { return display.GetRed(level); }
		public double GetGreen(int level) { return display.GetGreen(level); }
		public double GetBlue(int level) { return display.GetBlue(level); }
		public double GetGamma(int level) { return display.GetGamma(level); }

		public int SetRed(int level, double value, bool updateNow = true) { display.SetRed(level, value, updateNow); controlsDirty |= !updateNow; return 1; }
		public int SetGreen(int level, double value, bool updateNow = true) { display.SetGreen(level, value, updateNow); controlsDirty |= !updateNow; return 1; }
		public int SetBlue(int level, double value, bool updateNow = true) { display.SetBlue(level, value, updateNow); controlsDirty |= !updateNow; return 1; }
		public int SetGamma(int level, double value, bool updateNow = true) { display.SetGamma(level, value, updateNow); controlsDirty |= !updateNow; return 1; }

		/// <summary>
		/// Sets the three channels of a level; with setGamma the white (gamma) channel gets the
		/// green value as well.
		/// </summary>
		public int SetRGB(int level, double red, double green, double blue, bool setGamma, bool updateNow)
		{
			display.SetRGB(level, red, green, blue, updateNow && !setGamma);
			if (setGamma)
			{
				display.SetGamma(level, green, updateNow);
			}
			controlsDirty |= !updateNow;
			return 1;
		}
		#endregion

		#region CMS
		public bool ResetCMS() { return display.ResetCMS(); }
		public bool SetColorSpaceAdjustmentPointControl(int adjustmentPoint) { return display.SetColorSpaceAdjustmentPointControl(adjustmentPoint); }

		public double RedHue { get { return display.RedHue; } }
		public double GreenHue { get { return display.GreenHue; } }
		public double BlueHue { get { return display.BlueHue; } }
		public double CyanHue { get { return display.CyanHue; } }
		public double MagentaHue { get { return display.MagentaHue; } }
		public double YellowHue { get { return display.YellowHue; } }
		public double RedSaturation { get { return display.RedSaturation; } }
		public double GreenSaturation { get { return display.GreenSaturation; } }
		public double BlueSaturation { get { return display.BlueSaturation; } }
		public double CyanSaturation { get { return display.CyanSaturation; } }
		public double MagentaSaturation { get { return display.MagentaSaturation; } }
		public double YellowSaturation { get { return display.YellowSaturation; } }
		public double RedLuminance { get { return display.RedLuminance; } }
		public double GreenLuminance { get { return display.GreenLuminance; } }
		public double BlueLuminance { get { return display.BlueLuminance; } }
		public double CyanLuminance { get { return display.CyanLuminance; } }
		public double MagentaLuminance { get { return display.MagentaLuminance; } }
		public double YellowLuminance { get { return display.YellowLuminance; } }

		public double RedRed { get { return display.RedRed; } }
		public double RedGreen { get { return display.RedGreen; } }
		public double RedBlue { get { return display.RedBlue; } }
		public double GreenRed { get { return display.GreenRed; } }
		public double GreenGreen { get { return display.GreenGreen; } }
		public double GreenBlue { get { return display.GreenBlue; } }
		public double BlueRed { get { return display.BlueRed; } }
		public double BlueGreen { get { return display.BlueGreen; } }
		public double BlueBlue { get { return display.BlueBlue; } }
		public double CyanRed { get { return display.CyanRed; } }
		public double CyanGreen { get { return display.CyanGreen; } }
		public double CyanBlue { get { return display.CyanBlue; } }
		public double MagentaRed { get { return display.MagentaRed; } }
		public double MagentaGreen { get { return display.MagentaGreen; } }
		public double MagentaBlue { get { return display.MagentaBlue; } }
		public double YellowRed { get { return display.YellowRed; } }
		public double YellowGreen { get { return display.YellowGreen; } }
		public double YellowBlue { get { return display.YellowBlue; } }

		public double GetGamutLuminance(GamutColor color)
		{
			switch (color)
			{
				case GamutColor.Red: return display.RedLuminance;
				case GamutColor.Green: return display.GreenLuminance;
				case GamutColor.Blue: return display.BlueLuminance;
				case GamutColor.Cyan: return display.CyanLuminance;
				case GamutColor.Magenta: return display.MagentaLuminance;
				case GamutColor.Yellow: return display.YellowLuminance;
				default: return display.WhiteLuminance;
			}
		}

		public bool SetGamutLuminance(GamutColor color, double value, bool updateNow)
		{
			controlsDirty |= !updateNow;
			switch (color)
			{
				case GamutColor.Red: return display.SetRedLuminance(value, updateNow);
				case GamutColor.Green: return display.SetGreenLuminance(value, updateNow);
				case GamutColor.Blue: return display.SetBlueLuminance(value, updateNow);
				case GamutColor.Cyan: return display.SetCyanLuminance(value, updateNow);
				case GamutColor.Magenta: return display.SetMagentaLuminance(value, updateNow);
				case GamutColor.Yellow: return display.SetYellowLuminance(value, updateNow);
				default: return display.SetWhiteLuminance(value, updateNow);
			}
		}

		public bool SetGamutHue(GamutColor color, double value, bool updateNow)
		{
			controlsDirty |= !updateNow;
			switch (color)
			{
				case GamutColor.Red: return display.SetRedHue(value, updateNow);
				case GamutColor.Green: return display.SetGreenHue(value, updateNow);
				case GamutColor.Blue: return display.SetBlueHue(value, updateNow);
				case GamutColor.Cyan: return display.SetCyanHue(value, updateNow);
				case GamutColor.Magenta: return display.SetMagentaHue(value, updateNow);
				case GamutColor.Yellow: return display.SetYellowHue(value, updateNow);
				default: return display.SetWhiteHue(value, updateNow);
			}
		}

		public bool SetGamutSaturation(GamutColor color, double value, bool updateNow)
		{
			controlsDirty |= !updateNow;
			switch (color)
			{
				case GamutColor.Red: return display.SetRedSaturation(value, updateNow);
				case GamutColor.Green: return display.SetGreenSaturation(value, updateNow);
				case GamutColor.Blue: return display.SetBlueSaturation(value, updateNow);
				case GamutColor.Cyan: return display.SetCyanSaturation(value, updateNow);
				case GamutColor.Magenta: return display.SetMagentaSaturation(value, updateNow);
				case GamutColor.Yellow: return display.SetYellowSaturation(value, updateNow);
				default: return display.SetWhiteSaturation(value, updateNow);
			}
		}

		public bool SetGamutRGB(GamutColor color, double red, double green, double blue, bool updateNow)
		{
			controlsDirty |= !updateNow;
			switch (color)
			{
				case GamutColor.Red: return display.SetRedRGB(red, green, blue, updateNow);
				case GamutColor.Green: return display.SetGreenRGB(red, green, blue, updateNow);
				case GamutColor.Blue: return display.SetBlueRGB(red, green, blue, updateNow);
				case GamutColor.Cyan: return display.SetCyanRGB(red, green, blue, updateNow);
				case GamutColor.Magenta: return display.SetMagentaRGB(red, green, blue, updateNow);
				case GamutColor.Yellow: return display.SetYellowRGB(red, green, blue, updateNow);
				default: return display.SetWhiteRGB(red, green, blue, updateNow);
			}
		}

		public void GetGamutRGB(GamutColor color, out double red, out double green, out double blue)
		{
			switch (color)
			{
				case GamutColor.Red: red = display.RedRed; green = display.RedGreen; blue = display.RedBlue; break;
				case GamutColor.Green: red = display.GreenRed; green = display.GreenGreen; blue = display.GreenBlue; break;
				case GamutColor.Blue: red = display.BlueRed; green = display.BlueGreen; blue = display.BlueBlue; break;
				case GamutColor.Cyan: red = display.CyanRed; green = display.CyanGreen; blue = display.CyanBlue; break;
				case GamutColor.Magenta: red = display.MagentaRed; green = display.MagentaGreen; blue = display.MagentaBlue; break;
				case GamutColor.Yellow: red = display.YellowRed; green = display.YellowGreen; blue = display.YellowBlue; break;
				default: red = display.WhiteRed; green = display.WhiteGreen; blue = display.WhiteBlue; break;
			}
		}
		#endregion

		#region 3D LUT
		public double Get_3D_LutVal_Red(ushort redIndex, ushort greenIndex, ushort blueIndex) { return display.GetThreeDLutPointRed(redIndex, greenIndex, blueIndex); }
		public double Get_3D_LutVal_Green(ushort redIndex, ushort greenIndex, ushort blueIndex) { return display.GetThreeDLutPointGreen(redIndex, greenIndex, blueIndex); }
		public double Get_3D_LutVal_Blue(ushort redIndex, ushort greenIndex, ushort blueIndex) { return display.GetThreeDLutPointBlue(redIndex, greenIndex, blueIndex); }

		/// <summary>
		/// True while the display's 3D LUT holds its reset (identity) state.
		/// </summary>
		public bool Is3DLutDefault()
		{
			return is3DLutDefault;
		}
		private bool is3DLutDefault = true;

		public bool Reset_3D_Lut(bool updateNow)
		{
			is3DLutDefault = display.Reset3DLUT() || is3DLutDefault;
			return is3DLutDefault;
		}

		/// <summary>
		/// Writes one 3D LUT point, addressed by its encoded colour space index.
		/// </summary>
		public void Set_3D_LutVal(ulong colorspaceIndex, double red, double green, double blue, bool updateNow)
		{
			ushort redIndex, greenIndex, blueIndex;
			Colorspace.DecodeIndexRGB(colorspaceIndex, out redIndex, out greenIndex, out blueIndex);
			display.SetThreeDLutPoint(redIndex, greenIndex, blueIndex, red, green, blue);
			is3DLutDefault = false;
			if (updateNow)
			{
				display.WriteThreeDLut();
			}
		}

		public bool Reset_1D_LUT() { return display.Reset1DLUT(); }
		public int LastError { get { return display.LastError; } }

		/// <summary>
		/// Sends the measured grayscale or gamut (as the data string of SendDataCommand) to the
		/// display.
		/// </summary>
		public void SendGrayscaleData(string data) { display.SetGrayscaleMeasurements(data); }
		public void SendGamutData(string data) { display.SetGamutMeasurements(data); }

		/// <summary>
		/// Has the display build a unity grayscale from the measured primaries and white; loopCount
		/// is the pass of the run, the engine treats every pass alike.
		/// </summary>
		public bool UnityGrayscale(int loopCount, int gammaFormula, double gamma, double redX, double redY, double greenX, double greenY,
								   double blueX, double blueY, double whiteX, double whiteY, double whiteLuminance)
		{
			return display.UnityGrayscale(gammaFormula, gamma, redX, redY, greenX, greenY, blueX, blueY, whiteX, whiteY, whiteLuminance);
		}
		public bool ResetICC() { return display.ResetICC(); }

		/// <summary>
		/// Sends the display its profile, little-endian: the 15 measured colorant floats (white,
		/// black, red, green, blue XYZ), the red, green and blue tone curves, then what it was
		/// measured against: the target's 15 colorant floats, the gamma, the peak luminance (floats)
		/// and the gamma formula (an int).
		/// </summary>
		public void SetICC(ICC_Colorant_Data measured, ICC_Colorant_Data target, ICC_TRC curves, double gamma, GammaFormulas gammaFormula, double yMax, int iccVersion)
		{
			var packed = new List<byte>();
			AddColorants(packed, measured);
			foreach (ushort[] ramp in new[] { curves.RedRamp, curves.GreenRamp, curves.BlueRamp })
			{
				foreach (ushort value in ramp)
				{
					packed.AddRange(BitConverter.GetBytes(value));
				}
			}
			AddColorants(packed, target);
			packed.AddRange(BitConverter.GetBytes((float)gamma));
			packed.AddRange(BitConverter.GetBytes((float)yMax));
			packed.AddRange(BitConverter.GetBytes((int)gammaFormula));
			display.SetICCBuffer(packed.ToArray(), iccVersion);
		}

		static void AddColorants(List<byte> packed, ICC_Colorant_Data colorants)
		{
			foreach (float value in new[] { colorants.White_X, colorants.White_Y, colorants.White_Z, colorants.Black_X, colorants.Black_Y, colorants.Black_Z,
				colorants.Red_X, colorants.Red_Y, colorants.Red_Z, colorants.Green_X, colorants.Green_Y, colorants.Green_Z, colorants.Blue_X, colorants.Blue_Y, colorants.Blue_Z })
			{
				packed.AddRange(BitConverter.GetBytes(value));
			}
		}

		public const string BrightnessKey = "Brightness";

		/// <summary>
		/// Sets the brightness control to the light output asked for, as its place between the
		/// lowest and highest output of the display, in percent.
		/// </summary>
		public bool SetAbsoluteBrightness(int minNits, int curNits, int maxNits)
		{
			double percent = maxNits > minNits ? 100.0 * (curNits - minNits) / (maxNits - minNits) : 100.0;
			return SetControlValue(BrightnessKey, percent, true);
		}
		public bool ResetWall() { return display.ResetWall(); }
		public bool Reset_PRE_1D_LUT() { return display.ResetPre1D(); }
		public bool Write_Gamma_To_PQ(uint sdrGamma, double exponent, double maxY, double minY) { return display.WriteGammaToPQ(sdrGamma, exponent, maxY, minY); }
		public bool Write_Gamma_To_HDR(uint sdrGamma, double exponent, double maxY, double minY, uint hdrGamma, double hlgGamma) { return display.WriteGammaToHDR(sdrGamma, exponent, maxY, minY, hdrGamma, hlgGamma); }
		public bool Get_Firmware(out string fwVersion) { return display.GetFirmware(out fwVersion); }
		public string Firmware { get; set; }
		#endregion

		/// <summary>
		/// Runs one display IO command and sets done when it has finished; a failure cancels
		/// the context's IO.
		/// </summary>
		public void DoDispalyIO(IDisplayIOCommand command, System.Threading.EventWaitHandle done, CalContext context)
		{
			try
			{
				command.Execute(this);
			}
			catch (Exception ex)
			{
				AppLogger.WriteExceptionMessage(ex);
				context.IOCancled = true;
			}
			finally
			{
				done.Set();
			}
		}

		/// <summary>
		/// Called before and after a block of display IO, so the display can enter and leave its
		/// calibration mode.
		/// </summary>
		public void OnDisplayIOStarting()
		{
			InCalibrationMode = true;
		}

		public void OnDisplayIOEnding()
		{
			DoStandardUpdates();
			InCalibrationMode = false;
		}

		public void Dispose()
		{
			if (display is IDisposable disposable)
			{
				disposable.Dispose();
			}
		}
	}
}
