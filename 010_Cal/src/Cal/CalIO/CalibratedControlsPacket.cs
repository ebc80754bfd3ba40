/*
 * Turns a display's calibration state for each picture mode (its dynamic controls, active
 * grayscale LUT and six-colour CMS) from CalWinCOM hardware responses into JSON-serializable
 * objects. CCDPacket keys CCDModeData entries by mode ID; AddModeData builds each entry from a
 * hardware response and options, and that constructor converts the hardware controls, LUT points
 * and CMS nodes into CCDDynamicControl, CCDLUTPoint and CCDCMSControl. After deserialization,
 * LoadInitialize must run before any LUT point's BitLevelString is read, because the LUT parent
 * link is not stored in JSON. UpdateVersion stamps the packet before saving, and
 * IsVersionSupported rejects a missing or newer version on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


using CalWinCOM;
 
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel;

namespace Cal.CalIO
{
	#region Serialization Contracts

	/// <summary>
	/// Any type implementing a closed IDictionary&lt;K,V&gt; gets an array contract, so Json.NET
	/// writes dictionaries such as ModeData and LUT as arrays of Key/Value pairs instead of JSON
	/// objects with keys turned into property names.
	/// </summary>
	public class CalibratedControlsDataContractResolver : DefaultContractResolver
	{
		protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(Type objectType)
		{
			if (objectType.GetInterfaces().Any(i => i == typeof(IDictionary<,>) || (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))))
			{
				return base.CreateArrayContract(objectType);
			}

			return base.CreateContract(objectType);
		}
	}

	#endregion

	public class CCDPacket
	{
		private static Version LATEST_VERSION = new Version("1.0.0.0");
		/// <summary>
		/// JsonProperty lets Json.NET use the private setters while deserializing, and
		/// DefaultValueHandling.Include writes values even when they equal the type default.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public Version Version { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public string GUID { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public int DisplayID { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public Dictionary<int, CCDModeData> ModeData { get; private set; }

		public CCDPacket()
		{
			// A packet starts with no version, so IsVersionSupported is false until UpdateVersion
			// runs or a version is read from JSON.
			Version = null;
			GUID = String.Empty;
			DisplayID = int.MaxValue;
			ModeData = new Dictionary<int, CCDModeData>();
		}

		/// <summary>
		/// Call once after deserializing. It relinks each LUT point to its owning mode and rebuilds
		/// each mode's ignored CMS_Controls list, neither of which is written to JSON.
		/// </summary>
		public void LoadInitialize()
		{
			foreach (var data in ModeData.Values)
			{
				foreach (var LUTpoint in data.LUT.Values)
				{
					// Without this the point's _parent stays null and BitLevelString throws
					// NullReferenceException.
					LUTpoint.SetParent(data);
				}

				// Rebuilds the list so it references the CMS controls this mode holds after
				// loading.
				data.InitializeCMS_ControlsList();
			}
		}

		public void UpdateVersion()
		{
			Version = LATEST_VERSION;
		}

		public bool IsVersionSupported()
		{
			if (this.Version == null) return false;
			if (this.Version > LATEST_VERSION) return false;
			return true;
		}

		public void SetGUID(string guid)
		{
			GUID = guid;
		}

		public void SetDisplayID(int displayID)
		{
			DisplayID = displayID;
		}

		/// <summary>
		/// Returns without adding anything when hardware, its Display or options is null. The
		/// CCDModeData constructor dereferences options directly, so this guard is what keeps it
		/// from throwing.
		/// </summary>
		public void AddModeData(DisplayHardwareResponse hardware, IOptions options, int modeID, string modeName)
		{
			if (hardware == null || hardware.Display == null || options == null) return;

			var data = new CCDModeData(hardware, options, modeID, modeName);
			// Dictionary.Add throws on a duplicate key, so an existing entry for the same mode is
			// removed first; adding mode 3 twice keeps only the second capture.
			if (ModeData.ContainsKey(modeID))
			{
				ModeData.Remove(modeID);
			}

			ModeData.Add(modeID, data);
		}

		/// <summary>
		/// Deleting a mode ID that is not present does nothing.
		/// </summary>
		public void DeleteModeData(int modeID)
		{
			if (ModeData.ContainsKey(modeID))
			{
				ModeData.Remove(modeID);
			}
		}
	}

	public class CCDModeData
	{
		#region Properties

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool Is8Bit { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool IsVideoLevels { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public int ModeID { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public string ModeName { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public List<CCDDynamicControl> AvailableControls { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool IsLumaOnly { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool IsLumaActive { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public Dictionary<int, CCDLUTPoint> LUT { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSTypes CMS_Type { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSControl CMS_Red { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSControl CMS_Green { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSControl CMS_Blue { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSControl CMS_Cyan { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSControl CMS_Magenta { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSControl CMS_Yellow { get; private set; }
		[JsonIgnore] public List<CCDCMSControl> CMS_Controls { get; private set; }

		#endregion

		/// <summary>
		/// Used when no hardware is involved, such as deserialization. It gives six default CMS
		/// controls and builds CMS_Controls from them, and ModeID stays int.MaxValue.
		/// </summary>
		public CCDModeData()
		{
			Is8Bit = true;
			IsVideoLevels = false;

			ModeID = int.MaxValue;
			ModeName = String.Empty;

			AvailableControls = new List<CCDDynamicControl>();

			IsLumaOnly = false;
			IsLumaActive = false;
			LUT = new Dictionary<int, CCDLUTPoint>();

			CMS_Type = CCDCMSTypes.None;
			CMS_Red = new CCDCMSControl();
			CMS_Green = new CCDCMSControl();
			CMS_Blue = new CCDCMSControl();
			CMS_Cyan = new CCDCMSControl();
			CMS_Magenta = new CCDCMSControl();
			CMS_Yellow = new CCDCMSControl();

			InitializeCMS_ControlsList();
		}

		/// <summary>
		/// options must be non-null. hardware may be null, in which case the mode gets no controls,
		/// an empty LUT and default CMS.
		/// </summary>
		public CCDModeData(DisplayHardwareResponse hardware, IOptions options, int modeID, string modeName)
		{
			Is8Bit = options.Is8Bit;
			IsVideoLevels = options.IsVideoLevels;

			this.ModeID = modeID;
			this.ModeName = modeName;

			AvailableControls = new List<CCDDynamicControl>();

			IsLumaOnly = false;
			IsLumaActive = false;
			LUT = new Dictionary<int, CCDLUTPoint>();

			//Get Available Controls From Hardware
			if (hardware != null && hardware.AvailableControls != null && hardware.AvailableControls.Length > 0)
			{
				for (int i = 0; i < hardware.AvailableControls.Length; i++)
				{
					var control = new CCDDynamicControl(hardware.AvailableControls[i]);
					AvailableControls.Add(control);
				}
			}

			//Get Active LUT From Hardware
			if (hardware != null && hardware.ActiveGrayscaleLUT != null && hardware.ActiveGrayscaleLUT.LUT != null)
			{
				IsLumaOnly = hardware.ActiveGrayscaleLUT.IsLumaOnly;
				IsLumaActive = hardware.ActiveGrayscaleLUT.IsLumaActive;

				foreach (var point in hardware.ActiveGrayscaleLUT.LUT)
				{
					// Each point links back to this mode so BitLevelString can read Is8Bit and
					// IsVideoLevels. Add throws if the source yields the same key twice.
					var LUTpoint = new CCDLUTPoint(this, point.Value);
					LUT.Add(point.Key, LUTpoint);
				}
			}

			//Get CMS From Hardware
			if (hardware != null && hardware.CMS != null)
			{
				// Converts the CalWinCOM enum to the local enum by name; a name with no matching
				// CCDCMSTypes member makes Enum.Parse throw ArgumentException.
				this.CMS_Type = (CCDCMSTypes)Enum.Parse(typeof(CCDCMSTypes), hardware.CMS.CMS_Type.ToString());
				this.CMS_Red = new CCDCMSControl(hardware.CMS.RedControl);
				this.CMS_Green = new CCDCMSControl(hardware.CMS.GreenControl);
				this.CMS_Blue = new CCDCMSControl(hardware.CMS.BlueControl);
				this.CMS_Cyan = new CCDCMSControl(hardware.CMS.CyanControl);
				this.CMS_Magenta = new CCDCMSControl(hardware.CMS.MagentaControl);
				this.CMS_Yellow = new CCDCMSControl(hardware.CMS.YellowControl);
			}

			//No CMS or Hardware Returned Nulls (Currently Calibrated Mode Might Not Have CMS, But Other Modes Being Copied Might)
			if (hardware == null || hardware.CMS == null)
			{
				this.CMS_Type = CCDCMSTypes.None;
				this.CMS_Red = new CCDCMSControl();
				this.CMS_Green = new CCDCMSControl();
				this.CMS_Blue = new CCDCMSControl();
				this.CMS_Cyan = new CCDCMSControl();
				this.CMS_Magenta = new CCDCMSControl();
				this.CMS_Yellow = new CCDCMSControl();
			}

			// Must come after the CMS assignments so the list holds the final instances, not the
			// ones replaced above.
			InitializeCMS_ControlsList();
		}

		/// <summary>
		/// Fixed order: index 0 Red, 1 Green, 2 Blue, 3 Cyan, 4 Magenta, 5 Yellow. Each call
		/// discards the previous list, so callers holding the old list do not see the new one.
		/// </summary>
		public void InitializeCMS_ControlsList()
		{
			this.CMS_Controls = new List<CCDCMSControl>();
			this.CMS_Controls.Add(this.CMS_Red);
			this.CMS_Controls.Add(this.CMS_Green);
			this.CMS_Controls.Add(this.CMS_Blue);
			this.CMS_Controls.Add(this.CMS_Cyan);
			this.CMS_Controls.Add(this.CMS_Magenta);
			this.CMS_Controls.Add(this.CMS_Yellow);
		}
	}

	public class CCDDynamicControl
	{
		#region Properties

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDDisplayControlTypes Type { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool IsEnabled { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public string Key { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public string DisplayName { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Value { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public string TextValue { get; private set; }

		#endregion

		public CCDDynamicControl()
		{
			Type = CCDDisplayControlTypes.Blank;
			IsEnabled = false;
			Key = String.Empty;
			DisplayName = String.Empty;
			Value = 0;
			TextValue = String.Empty;
		}

		public CCDDynamicControl(DynamicControl control)
		{
			// Maps the hardware control type to the local enum by name and throws
			// ArgumentException if no member of that name exists.
			Type = (CCDDisplayControlTypes)Enum.Parse(typeof(CCDDisplayControlTypes), control.Type.ToString());
			IsEnabled = control.IsEnabled;
			Key = control.Key;
			DisplayName = control.DisplayName;
			Value = control.Value;
			// TextValue stays empty for types the switch does not handle, such as Blank.
			TextValue = String.Empty;

			switch (this.Type)
			{
				default:
					{
						break;
					}
				case CCDDisplayControlTypes.Ranged:
					{
						// Uses the current culture, so 12.5 becomes "12.5" or "12,5" depending on
						// the machine.
						this.TextValue = this.Value.ToString();
						break;
					}
				case CCDDisplayControlTypes.Numeric:
					{
						this.TextValue = this.Value.ToString();
						break;
					}
				case CCDDisplayControlTypes.Bools:
					{
						// Only exactly 1 shows the check mark; 0, 2 or 0.999 all show the cross.
						this.TextValue = this.Value == 1 ? "✓" : "✕";
						break;
					}
				case CCDDisplayControlTypes.Enums:
					{
						// TextValue stays empty if the control is not an EnumDisplayControl or if
						// no available value equals Value exactly (double equality).
						var enumText = control as EnumDisplayControl;
						if (enumText != null)
						{
							var entry = enumText.AvailableValues.FirstOrDefault(v => v.Value == this.Value);
							if (entry != null)
							{
								this.TextValue = entry.Name;
							}
						}
						break;
					}
				case CCDDisplayControlTypes.String:
					{
						// TextValue stays empty if the control is not a TextDisplayControl.
						var stringText = control as TextDisplayControl;
						if (stringText != null)
						{
							this.TextValue = stringText.TextValue;
						}
						break;
					}
			}
		}
	}

	public class CCDLUTPoint
	{
		/// <summary>
		/// Not serialized; set by the hardware constructor or by SetParent during LoadInitialize.
		/// </summary>
		private CCDModeData _parent;

		#region Properties

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public int BitLevel { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Red { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Green { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Blue { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Luma { get; private set; }

		#endregion
		#region Interface Properties

		/// <summary>
		/// The percentage depends on the parent mode's bit depth and video-levels flags, so the
		/// same BitLevel can show different text in different modes. It throws if _parent is null.
		/// </summary>
		[JsonIgnore] public string BitLevelString { get { return Utility.GetPercentRoundedFromBit(this.BitLevel, this._parent.Is8Bit, this._parent.IsVideoLevels).ToString(); } }
		/// <summary>
		/// "0.#####" keeps up to five decimals and drops trailing zeros: 0.123456 gives "0.12346",
		/// 1.50 gives "1.5", 2 gives "2".
		/// </summary>
		[JsonIgnore] public string RedString { get { return this.Red.ToString("0.#####"); } }
		[JsonIgnore] public string GreenString { get { return this.Green.ToString("0.#####"); } }
		[JsonIgnore] public string BlueString { get { return this.Blue.ToString("0.#####"); } }
		[JsonIgnore] public string LumaString { get { return this.Luma.ToString("0.#####"); } }

		#endregion

		/// <summary>
		/// Until deserialization or the hardware constructor fills them, BitLevel is int.MaxValue
		/// and every channel is positive infinity, which the string properties format as the
		/// culture's infinity symbol.
		/// </summary>
		public CCDLUTPoint()
		{
			_parent = null;
			BitLevel = int.MaxValue;
			Red = double.PositiveInfinity;
			Green = double.PositiveInfinity;
			Blue = double.PositiveInfinity;
			Luma = double.PositiveInfinity;
		}

		public CCDLUTPoint(CCDModeData parent, GrayscaleLUTPoint point)
		{
			_parent = parent;
			BitLevel = point.BitLevel;
			Red = point.Red;
			Green = point.Green;
			Blue = point.Blue;
			Luma = point.Luma;
		}

		public void SetParent(CCDModeData parent)
		{
			_parent = parent;
		}
	}

	public class CCDCMSControl
	{
		#region Properties

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public CCDCMSColors CMS_Color { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Hue { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Saturation { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Luminance { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Red { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Green { get; private set; }
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public double Blue { get; private set; }

		#endregion
		#region Interface Properties

		[JsonIgnore] public string HueString { get { return this.Hue.ToString("0.#####"); } }
		[JsonIgnore] public string SaturationString { get { return this.Saturation.ToString("0.#####"); } }
		[JsonIgnore] public string LuminanceString { get { return this.Luminance.ToString("0.#####"); } }
		[JsonIgnore] public string RedString { get { return this.Red.ToString("0.#####"); } }
		[JsonIgnore] public string GreenString { get { return this.Green.ToString("0.#####"); } }
		[JsonIgnore] public string BlueString { get { return this.Blue.ToString("0.#####"); } }

		#endregion

		/// <summary>
		/// These defaults are what a mode holds for each colour when the hardware reports no CMS.
		/// </summary>
		public CCDCMSControl()
		{
			CMS_Color = CCDCMSColors.White;
			Hue = double.PositiveInfinity;
			Saturation = double.PositiveInfinity;
			Luminance = double.PositiveInfinity;
			Red = double.PositiveInfinity;
			Green = double.PositiveInfinity;
			Blue = double.PositiveInfinity;
		}

		public CCDCMSControl(CMS_ControlNode node)
		{
			// Converts the node's colour by name; an unmatched name makes Enum.Parse throw
			// ArgumentException.
			CMS_Color = (CCDCMSColors)Enum.Parse(typeof(CCDCMSColors), node.Color.ToString());
			Hue = node.Hue;
			Saturation = node.Saturation;
			Luminance = node.Luminance;
			Red = node.Red;
			Green = node.Green;
			Blue = node.Blue;
		}
	}
}
