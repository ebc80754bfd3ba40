using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// Base of the answers ContextManager gives when hardware is added: the connection status.
	/// </summary>
	public abstract class ContextHardwareResponse : ICalDataSourceProvider
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public HardwareConnectionStatus Status { get; protected set; }
		public abstract bool IsSimulated { get; }
		public abstract string DisplayName { get; }

		#region ICalDataSourceProvider
		/// <summary>
		/// The report fields of the hardware: its name and connection status, then the fields of
		/// the kind of hardware.
		/// </summary>
		public string[] PropertyNames { get { return GetFields().Keys.ToArray(); } }

		public IFieldValue GetPropertyValue(string propertyName)
		{
			string value;
			GetFields().TryGetValue(propertyName, out value);
			return new CalBindingStringFieldValue() { ValueAsString = value };
		}

		protected virtual Dictionary<string, string> GetFields()
		{
			return new Dictionary<string, string>() { { "Name", DisplayName }, { "Status", Status.ToString() } };
		}
		#endregion

		/// <summary>
		/// Not connected, then activation, then licence, is the order the states are checked in.
		/// </summary>
		internal static MeasureHardware.ConnectedStatus GetConnectionStatus(ICalHardware hardware)
		{
			if (!hardware.IsConnected)
				return MeasureHardware.ConnectedStatus.NotConnected;
			if (hardware.RequiresActivation)
				return MeasureHardware.ConnectedStatus.ActivationRequired;
			if (!hardware.IsLicensed)
				return MeasureHardware.ConnectedStatus.NotLicensed;
			return MeasureHardware.ConnectedStatus.ConnectionOk;
		}

		internal static HardwareConnectionStatus GetStatus(ICalHardware hardware)
		{
			if (hardware == null)
				return HardwareConnectionStatus.Failure;
			switch (GetConnectionStatus(hardware))
			{
				case MeasureHardware.ConnectedStatus.ConnectionOk:
					return HardwareConnectionStatus.ConnectedOK;
				case MeasureHardware.ConnectedStatus.NotLicensed:
					return HardwareConnectionStatus.NotLicense;
				case MeasureHardware.ConnectedStatus.ActivationRequired:
					return HardwareConnectionStatus.ActivationRequired;
				default:
					return HardwareConnectionStatus.Failure;
			}
		}
	}

	public class MeterHardwareResponse : ContextHardwareResponse
	{
		/// <summary>Meter type IDs of the external C6 meter and the built-in sensor.</summary>
		public const int MeterC6ZmlTypeId = 59;
		public const int MeterKatanaTypeId = 84;

		internal MeterHardwareResponse(CalMeter meter)
		{
			Meter = meter;
			Status = GetStatus(meter);
		}

		public CalMeter Meter { get; private set; }
		public override bool IsSimulated { get { return Meter.IsSimulated; } }
		public override string DisplayName { get { return Meter.MeterName; } }
		public XML_MeterInit XMLInit { get { return new XML_MeterInit(Meter.InitedFrom); } }

		/// <summary>
		/// The meter's calibration certificate: the first certificate pattern of its meter list
		/// entry with the serial number put in; null when the meter has none.
		/// </summary>
		public string NIST_Path
		{
			get
			{
				NIST_Info info = Meter.InitedFrom.MeterDeviceInfo == null ? null : Meter.InitedFrom.MeterDeviceInfo.NIST_FileInfo;
				if (info == null || !info.SupportsNIST || info.SerialPatterns == null || info.SerialPatterns.Length == 0)
					return null;
				return string.Format(info.SerialPatterns[0].Pattern, Meter.InitedFrom.MeterSerial);
			}
		}

		/// <summary>
		/// Sets the meter's "Mode" by the mode's name; false for another key or an unknown mode.
		/// </summary>
		public bool TrySetProperty(string key, string value)
		{
			MeterMode mode = key == "Mode" ? Meter.SupportedMeterModes.FirstOrDefault(m => m.Name == value) : null;
			if (mode == null)
				return false;
			Meter.MeterMode = mode;
			return true;
		}

		protected override Dictionary<string, string> GetFields()
		{
			Dictionary<string, string> fields = base.GetFields();
			fields["Serial Number"] = Meter.InitedFrom.MeterSerial;
			fields["Mode"] = Meter.MeterMode == null ? "" : Meter.MeterMode.Name;
			return fields;
		}
	}

	public class SourceHardwareResponse : ContextHardwareResponse
	{
		internal SourceHardwareResponse(CalPatternSource source)
		{
			Source = source;
			Status = GetStatus(source);
			source.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "LastPattern")
					OnPropertyChanged("LastPattern");
			};
		}

		public CalPatternSource Source { get; private set; }

		/// <summary>
		/// The pattern last sent to the source (null before the first); a change is told as the
		/// source shows one.
		/// </summary>
		public ISourcePattern LastPattern { get { return Source.LastPattern; } }
		public override bool IsSimulated { get { return Source.IsSimulated; } }
		public override string DisplayName { get { return Source.Name; } }
		public double Delay { get { return Source.Delay; } set { Source.Delay = value; } }
		public XML_SourceInit XMLInit { get { return new XML_SourceInit(Source.InitedFrom); } }
		protected override Dictionary<string, string> GetFields()
		{
			Dictionary<string, string> fields = base.GetFields();
			fields["Delay"] = Delay.ToString();
			fields["Window Size"] = Source.GetWindowSize();
			return fields;
		}

		public SpecialtyPattern[] SpecialtyPatterns { get { return Source.DeviceInfo.Patterns; } }

		/// <summary>
		/// While set, patterns are not sent to the source; they count as shown.
		/// </summary>
		public bool SupressPatterns
		{
			get { return Source.SupressPatterns; }
			set { Source.SupressPatterns = value; }
		}

		public HDRMetadataModes HDRMetaDataMode
		{
			get { return Source.HDRMetaDataMode; }
			set { Source.HDRMetaDataMode = value; }
		}

		/// <summary>
		/// Sets a source control by its key; false when the source refuses it.
		/// </summary>
		public bool TrySetProperty(string key, string value)
		{
			return Source.SetControlStringValue(key, value, true);
		}

		/// <summary>
		/// The window the source's patterns are drawn in; at first the source's default size.
		/// </summary>
		public Valmenex.LorneBex.SourceSize CurrentWindowSize
		{
			get { return Source.CurrentWindowSize; }
			set { Source.CurrentWindowSize = value; }
		}
	}

	public class DisplayHardwareResponse : ContextHardwareResponse
	{
		internal DisplayHardwareResponse(CalDisplay display)
		{
			Display = display;
			Status = GetStatus(display);
			// One segment for each cell of a display wall (GridX by GridY), or one for a single
			// display.
			DisplayDeviceSetup setup = display.InitedFrom.DisplayInfo.Setup;
			int columns = setup.EnableUniformityGrid ? Math.Max(1, setup.GridX) : 1;
			int rows = setup.EnableUniformityGrid ? Math.Max(1, setup.GridY) : 1;
			WallSegments = new List<DisplayWallSegment>();
			for (int row = 1; row <= rows; row++)
			{
				for (int column = 1; column <= columns; column++)
				{
					WallSegments.Add(new DisplayWallSegment(column, row));
				}
			}
		}

		public List<DisplayWallSegment> WallSegments { get; private set; }

		/// <summary>
		/// The ramp with the midpoint of each pair of neighbouring steps added between them.
		/// </summary>
		public static ushort[] DoubleDensity(ushort[] ramp)
		{
			var result = new List<ushort>();
			for (int i = 0; i < ramp.Length; i++)
			{
				if (i > 0)
				{
					result.Add((ushort)((ramp[i - 1] + ramp[i]) / 2));
				}
				result.Add(ramp[i]);
			}
			return result.Distinct().ToArray();
		}

		/// <summary>
		/// Every other step of the ramp, always keeping the last step.
		/// </summary>
		public static ushort[] HalveDensity(ushort[] ramp)
		{
			var result = ramp.Where((step, i) => i % 2 == 0).ToList();
			if (result.Last() != ramp.Last())
			{
				result.Add(ramp.Last());
			}
			return result.ToArray();
		}

		public CalDisplay Display { get; private set; }
		public override bool IsSimulated { get { return false; } }
		public override string DisplayName { get { return Display.Name; } }
		public XML_DisplayInit XMLInit { get { return new XML_DisplayInit(Display.InitedFrom); } }
		/// <summary>
		/// Set when full cube calibrations also build the unity grayscale.
		/// </summary>
		public bool Enable3DUGS { get; set; }
		public DynamicControl[] AvailableControls { get { return Display.AvailableControls.Values.ToArray(); } }
		public GrayscaleLUT ActiveGrayscaleLUT { get { return Display.ActiveGrayscaleLUT; } }
		public CMS_Controls CMS { get { return Display.CMS; } }
		public PatternAdaptive3D_Spline Pattern3DLUT { get { return Display.Pattern3DLUT; } }
		public bool SupportsVirutalLut { get { return Display.InitedFrom.DisplayInfo.Setup.SupportsVirtualLUT; } }
		public double CMS_StepSize { get { return Display.InitedFrom.DisplayInfo.Setup.StepSize; } }
		public double CMS_NativeStepSize { get { return Display.InitedFrom.DisplayInfo.Setup.StepNative; } }

		public bool IsVirtualLutEnabled
		{
			get { return Display.IsVirtualLutEnabled; }
			set { Display.IsVirtualLutEnabled = value; }
		}
		public DatapointSetDescription DataPoints { get { return Display.DataPoints; } set { Display.DataPoints = value; } }
		public DisplayControls Controls { get { return Display.Controls; } }
		public DatapointSetDescription[] DataPointsAvailable { get { return Display.InitedFrom.DataPointsAvailable; } }

		/// <summary>
		/// The display memory (preset) in use; changing it re-reads the controls and LUTs.
		/// </summary>
		public int MemoryID
		{
			get { return Display.MemoryID; }
			set { Display.MemoryID = value; }
		}

		/// <summary>
		/// Sets a display control by its key; false when the display refuses it.
		/// </summary>
		public bool TrySetProperty(string key, string value)
		{
			return Display.SetControlStringValue(key, value, true);
		}

		public void UpdateDisplayControls()
		{
			Display.Init_LUT_CMS();
		}

		/// <summary>
		/// Gains are there when the display has all three gain controls; luminance when its CMS
		/// adjusts luminance.
		/// </summary>
		public bool SupportsGains
		{
			get
			{
				return Display.AvailableControls.ContainsKey(CalDisplay.RedGainKey) && Display.AvailableControls.ContainsKey(CalDisplay.GreenGainKey)
					&& Display.AvailableControls.ContainsKey(CalDisplay.BlueGainKey);
			}
		}

		public bool SupportsLuminance { get { return Display.Controls.GamutLumininace != CMS_ControlPoints.None; } }

		/// <summary>
		/// Set when CGT patches are read in random order rather than file order.
		/// </summary>
		public bool CGTPatchRandomize { get; set; }

		/// <summary>
		/// The command that brings one grayscale level to its target through the display's LUT
		/// point at that level; null when the LUT has no point there or the data set has not the
		/// level. A luma-only LUT adjusts luma whatever channel is asked for. The target luminance
		/// and the peak-as-white flag are carried by the data set's colour space, so they only
		/// keep the callers' form.
		/// </summary>
		public IGrayscaleSingleComponent GetGSAdjustment(GrayScaleDataSet dataSet, int level, double targetY, LuminanceTypes luminanceChannel, IOptionsForIO options,
			double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log, bool peakIsWhite)
		{
			GrayscaleLUTPoint lutPoint;
			MeasureDataPoint dataPoint = dataSet.GetSingleMeasureByColorspace(Colorspace.EncodeRGB_Index((ushort)level, (ushort)level, (ushort)level));
			if (dataPoint == null || !ActiveGrayscaleLUT.LUT.TryGetValue(level, out lutPoint))
			{
				return null;
			}
			LuminanceTypes channel = ActiveGrayscaleLUT.IsLumaOnly ? LuminanceTypes.White : luminanceChannel;
			return new SetGrayscalePoint(dataPoint, channel, lutPoint.RGB_Info, ActiveGrayscaleLUT.IsRampLUT, options, deltaE_Threshold, deltaE_Formula, log);
		}

		/// <summary>
		/// The command that moves one CMS node toward its target: the RGB controls of an RGB or
		/// matrix CMS, otherwise the HSL controls, as one group when they interact; null when the
		/// display has neither.
		/// </summary>
		public IGamutSingleCommand GetGamutAdjustment(MeasureDataPoint dataPoint, RunType runType, CMS_ControlNode node, double target_x, double target_y, double target_Yn,
			IOptionsForIO options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
		{
			CMS_Description cms = CMS.CMS_Info;
			if (cms.RGB_CMS != null)
			{
				return new SetGamutRGB(dataPoint, runType, node.Color, cms.RGB_CMS.RGB_Description, cms.RGB_CMS.IsMatrix, options, deltaE_Threshold, deltaE_Formula, log);
			}
			if (cms.HSL_CMS == null)
			{
				return null;
			}
			if (cms.HSL_CMS.OverlyInteractive)
			{
				return new SetGamutCrosstalkHSL(dataPoint, runType, node, cms.HSL_CMS, target_x, target_y, target_Yn, options, deltaE_Threshold, deltaE_Formula, log);
			}
			return new SetGamutHSL(dataPoint, runType, node, cms.HSL_CMS, target_x, target_y, target_Yn, options, deltaE_Threshold, deltaE_Formula, log);
		}

		public bool CVT_File(string path) { return Display.CVT_File(path); }
		public bool CGT_Post(string path) { return Display.CGT_Post(path); }
		public bool CGT_Lut(string path) { return Display.CGT_Lut(path); }
		public bool CGT_PreMatrixPost(string path) { return Display.CGT_PreMatrixPost(path); }
		public bool CGT_ICC(string path) { return Display.CGT_ICC(path); }
	}
}
