/*
 * Holds one display calibration profile: its targets (white point, gamut, EOTF, gamma, luminance
 * and intent) and its results (colour matrix, post gamma ramp, DDC control values and ICC data).
 * It can be read through ICalibrationTargetSet and bound through PropertyChanged. Each API-facing
 * property that XmlSerializer does not write is marked XmlIgnore and paired with an _XML or
 * _String property that converts it, and a change made through either side raises notifications
 * for both names. SetTargetByIntent fills the targets from a preset, SetOptions pushes them into
 * an IOptions object, and CopyTargetsFrom and CopyFrom take values from other sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using CalAppPlatform;
using Cal.CalIO;
using ClientPlatform;
using Valmenex.LorneBex;

namespace XmlDB
{
	/// <summary>
	/// Can be read by consumers as ICalibrationTargetSet.
	/// </summary>
	public class XML_CalibrationSet : ICalibrationTargetSet, INotifyPropertyChanged
	{
		private bool _IsCalibrated;
		private string _Name;
		private int _ProfileID;
		private DateTime _CalibrationDate;
		private uint _BacklightCalibrationTime;
		private bool _UseNativeGamut;
		private WhiteTarget _White;
		private GamutPrimarySet _GamutTarget;
		private GammaFormulas _EOTF;
		private double _Gamma;
		private double _TargetNits;
		private CalibrationIntent _Intent;
		private CMS_Matrix _Matrix_XML;
		private GammaRamp _PostRamp_XML;
		/// <summary>
		/// Maps capability code to value; the dictionary is replaced as a whole only through
		/// DDC_ControlStore_XML, the constructor or CopyFrom.
		/// </summary>
		private Dictionary<int, int> _DDC_Controls;
		private byte[] _ICC_Data;

		public event PropertyChangedEventHandler PropertyChanged;

		#region Constructors
		public XML_CalibrationSet()
		{
			// XmlSerializer calls this constructor before applying stored values, so anything
			// missing from a file keeps these defaults: identity matrix, identity ramp, no DDC
			// controls, D65 white and Rec709_sRGB gamut.
			Matrix_XML = new CMS_Matrix();
			PostRamp_XML = new GammaRamp();
			DDC_Controls = new Dictionary<int, int>();
			// Setting WhitePoint in the initializer runs its setter, which loads the D65 x and y.
			White = new WhiteTarget() { WhitePoint = WhitePointTargets.D65 };
			GamutTarget = GamutPrimarySet.Rec709_sRGB;
		}
		#endregion

		#region Calibration Properties
		#region IsCalibrated
		[XmlAttribute]
		public bool IsCalibrated
		{
			get { return _IsCalibrated; }
			set
			{
				// As in each setter here, PropertyChanged fires only when the value differs. The
				// WhiteTarget, CMS_Matrix, GammaRamp, dictionary and byte array properties compare
				// by reference, so a new but equal object still counts as a change.
				if (value != _IsCalibrated)
				{
					_IsCalibrated = value;
					this.OnPropertyChanged("IsCalibrated");
				}
			}
		}
		#endregion

		[XmlAttribute]
		public string Name
		{
			get { return _Name; }
			set
			{
				if (value != _Name)
				{
					_Name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}

		#region ProfileID
		[XmlAttribute]
		public int ProfileID
		{
			get { return _ProfileID; }
			set
			{
				if (value != _ProfileID)
				{
					_ProfileID = value;
					this.OnPropertyChanged("ProfileID");
				}
			}
		}
		#endregion

		#region Calibration Date
		[XmlAttribute]
		public DateTime CalibrationDate
		{
			get { return _CalibrationDate; }
			set
			{
				if (value != _CalibrationDate)
				{
					_CalibrationDate = value;
					this.OnPropertyChanged("CalibrationDate");
				}
			}
		}
		#endregion

		#region BacklightCalibrationTime
		[XmlAttribute]
		public uint BacklightCalibrationTime
		{
			get { return _BacklightCalibrationTime; }
			set
			{
				if (value != _BacklightCalibrationTime)
				{
					_BacklightCalibrationTime = value;
					this.OnPropertyChanged("BacklightCalibrationTime");
				}
			}
		}
		#endregion
		#endregion

		#region Calibration Targets
		#region UseNativeGamut
		[XmlAttribute]
		public bool UseNativeGamut
		{
			get { return _UseNativeGamut; }
			set
			{
				if (value != _UseNativeGamut)
				{
					_UseNativeGamut = value;
					this.OnPropertyChanged("UseNativeGamut");
				}
			}
		}
		#endregion

		IWhiteTarget ICalibrationTargetSet.White
		{
			// Reading returns the stored WhiteTarget itself, while assigning wraps any
			// IWhiteTarget in a new WhiteTarget that copies its white point and coordinates.
			get { return this.White; }
			set
			{
				this.White = new WhiteTarget(value);
			}
		}

		#region White
		[XmlElement]
		public WhiteTarget White
		{
			get { return _White; }
			set
			{
				if (value != _White)
				{
					_White = value;
					this.OnPropertyChanged("White");
				}
			}
		}
		#endregion

		#region Gamut
		[XmlElement("GamutTarget")]
		public GamutPrimarySet_XML GamutTarget_XML // Necessary for serialization
		{
			// The serializer reads and writes the gamut only through this converted form; setting
			// it goes through GamutTarget so that both change notifications fire.
			get { return GamutTarget.GetXML(); }
			set { GamutTarget = GamutPrimarySet.GetResoteredGamutSet(value); }
		}

		[XmlIgnore]
		public GamutPrimarySet GamutTarget
		{
			get { return _GamutTarget; }
			set
			{
				if (value != _GamutTarget)
				{
					_GamutTarget = value;
					this.OnPropertyChanged("GamutTarget");
					// Both names are raised so that bindings to either the object or its XML form
					// refresh.
					this.OnPropertyChanged("GamutTarget_XML");
				}
			}
		}
		#endregion

		#region EOTF and Gamma
		[XmlAttribute]
		public GammaFormulas EOTF
		{
			get { return _EOTF; }
			set
			{
				if (value != _EOTF)
				{
					_EOTF = value;
					this.OnPropertyChanged("EOTF");
				}
			}
		}

		[XmlAttribute]
		public double Gamma
		{
			get { return _Gamma; }
			set
			{
				if (value != _Gamma)
				{
					_Gamma = value;
					this.OnPropertyChanged("Gamma");
				}
			}
		}
		#endregion

		#region Target Nits
		[XmlAttribute]
		public double TargetNits
		{
			get { return _TargetNits; }
			set
			{
				if (value != _TargetNits)
				{
					_TargetNits = value;
					this.OnPropertyChanged("TargetNits");
				}
			}
		}
		#endregion

		#region Intent
		[XmlAttribute]
		public CalibrationIntent Intent
		{
			get { return _Intent; }
			set
			{
				if (value != _Intent)
				{
					_Intent = value;
					this.OnPropertyChanged("Intent");
				}
			}
		}
		#endregion
		#endregion

		#region Calibration Results
		#region Matrix
		[XmlElement("Matrix")]
		public CMS_Matrix Matrix_XML // Necessary for serialization
		{
			get { return _Matrix_XML; }
			set
			{
				if (value != _Matrix_XML)
				{
					_Matrix_XML = value;
					// Matrix is raised too, because its getter is derived from this field.
					this.OnPropertyChanged("Matrix");
					this.OnPropertyChanged("Matrix_XML");
				}
			}
		}

		[XmlIgnore]
		public MatrixCMS Matrix
		{
			// Double ensure that we always return a new matrix.
			get
			{
				// Each read builds a MatrixCMS from a fresh 3×3 array, so editing the result
				// leaves the stored rows untouched.
				if (Matrix_XML != null)
					return new MatrixCMS(Matrix_XML.GetMatrix());
				// When no matrix is stored, reading stores an identity CMS_Matrix and, as a side
				// effect, raises the Matrix and Matrix_XML notifications.
				Matrix_XML = new CMS_Matrix();
				return new MatrixCMS();
			}
			set
			{
				// Only the top-left 3×3 block of value.Matrix is taken; null stores the identity
				// matrix.
				if (value != null)
					Matrix_XML = new CMS_Matrix(value.Matrix);
				else
					Matrix_XML = new CMS_Matrix();
			}
		}
		#endregion

		#region PostRamp
		[XmlElement("PostRamp")]
		public GammaRamp PostRamp_XML // Necessary for serialization
		{
			get { return _PostRamp_XML; }
			set
			{
				if (value != _PostRamp_XML)
				{
					_PostRamp_XML = value;
					this.OnPropertyChanged("PostRamp_XML");
					this.OnPropertyChanged("PostRamp");
				}
			}
		}

		[XmlIgnore]
		public RAMP PostRamp // Directly compatible with APIs
		{
			// GetRamp returns a RAMP with new arrays, so edits to it do not change the stored
			// ramp; the setter likewise clones the incoming arrays.
			get { return PostRamp_XML.GetRamp(); }
			set { PostRamp_XML = new GammaRamp(value); }
		}
		#endregion

		#region DDC Controls
		[XmlArray("DDC_Controls")]
		[XmlArrayItem("DDC_Control")]
		public XmlKeyValueNode[] DDC_ControlStore_XML // Necessary for serialization
		{
			get 
			{
				// Each pair becomes a node holding two decimal strings, so {1: 5} becomes key "1"
				// with value "5"; a null dictionary serializes as an empty list.
				if (DDC_Controls != null)
					return
						DDC_Controls.Select(pair => new XmlKeyValueNode(pair.Key.ToString(), pair.Value.ToString()))
						            .ToArray();
				return new XmlKeyValueNode[0];
			}
			set
			{
				// A new dictionary is always built, so loading replaces the controls rather than
				// merging them; a null array gives an empty dictionary.
				var dictionary = new Dictionary<int, int>();
				if (value != null)
				{
					foreach (var control in value)
					{
						// An entry whose key or value is not an integer, or whose key repeats,
						// throws here and is skipped, so the first occurrence wins: nodes
						// ("1","5"), ("1","7") and ("a","2") load as {1: 5}.
						try
						{
							var cap = Int32.Parse(control.Key);
							var capVal = Int32.Parse(control.Value);
							dictionary.Add(cap, capVal);
						}
						catch
						{
						}
					}
				}
				DDC_Controls = dictionary;
			}
		}

		[XmlIgnore]
		public Dictionary<int, int> DDC_Controls
		{
			get { return _DDC_Controls; }
			private set
			{
				if (value != _DDC_Controls)
				{
					_DDC_Controls = value;
					this.OnPropertyChanged("DDC_Controls");
					this.OnPropertyChanged("DDC_ControlStore_XML");
				}
			}
		}
		#endregion

		#region ICC Data
		[XmlElement("ICC_Data")]
		public string ICC_Data_String // Necessary for serialization
		{
			get
			{
				// The data is written as Base64 text in the ICC_Data element, and a null array is
				// written as an empty string.
				if (ICC_Data != null)
					return Convert.ToBase64String(ICC_Data);
				return string.Empty;
			}
			set
			{
				try
				{
					// Text that is not valid Base64 throws and is ignored, leaving the previous
					// ICC_Data in place.
					byte[] bytes = Convert.FromBase64String(value);
					ICC_Data = bytes;
				}
				catch
				{
				}
			}
		}

		[XmlIgnore]
		public byte[] ICC_Data
		{
			get { return _ICC_Data; }
			set
			{
				if (value != _ICC_Data)
				{
					_ICC_Data = value;
					this.OnPropertyChanged("ICC_Data");
					this.OnPropertyChanged("ICC_Data_String");
				}
			}
		}
		#endregion
		#endregion

		#region Methods
		public void SetOptions(IOptions options)
		{
			// The white point type is always passed on, but explicit x and y are written only for
			// Custom; for named points the options receive just the type.
			options.GamutCoordinates.White.WhitePointType = this.White.WhitePoint;
			if (this.White.WhitePoint == WhitePointTargets.Custom)
			{
				options.GamutCoordinates.White.x = this.White.x;
				options.GamutCoordinates.White.y = this.White.y;
			}
			// When UseNativeGamut is set, Primaries is left as it already was in the options.
			if (!this.UseNativeGamut)
				options.GamutCoordinates.Primaries = this.GamutTarget;
			options.GammaFormula = this.EOTF;
			options.Gamma = this.Gamma;
			// Video levels and 8-bit are always fixed to false and true, whatever the targets are.
			options.IsVideoLevels = false;
			options.Is8Bit = true;

			// Default offset for PQ TV
			if (this.EOTF == GammaFormulas.ST_2084_HDR)
			{
				// Only for ST_2084_HDR is the black target set to 1 and black adjusted to that
				// target instead of to the measured black; other EOTFs leave these three options
				// untouched.
				options.BlackLevelTarget = 1;
				options.UseMeasuredBlack = false;
				options.AdjustBlackToTarget = true;
			}
		}

		public void SetTargetByIntent(CalibrationIntent intent)
		{
			// Every preset sets the white point, gamut and EOTF, but Gamma is set only by presets
			// using PowerFunction, so the others keep the previous Gamma. An undefined intent
			// throws before anything is changed, and Intent is recorded only after a preset
			// succeeds.
			switch (intent)
			{
				case CalibrationIntent.sRGB_Gamma22:
					// Setting WhitePoint on the existing White object reloads its x and y from the
					// named point.
					this.White.WhitePoint = WhitePointTargets.D65;
					this.GamutTarget = GamutPrimarySet.Rec709_sRGB;
					this.EOTF = GammaFormulas.StudioRGB;
					break;
				case CalibrationIntent.ARGB_Gamma22:
					this.White.WhitePoint = WhitePointTargets.D65;
					this.GamutTarget = GamutPrimarySet.Adobe;
					this.EOTF = GammaFormulas.PowerFunction;
					// This gives 2 + 51/256 = 2.19921875.
					this.Gamma = 2.0 + (51.0 / 256);
					break;
				case CalibrationIntent.Panel_Gamma24:
					this.White.WhitePoint = WhitePointTargets.D65;
					this.GamutTarget = GamutPrimarySet.Rec709_sRGB;
					this.EOTF = GammaFormulas.ITU_BT1886;
					break;
				case CalibrationIntent.DCP_Gamma26:
					this.White.WhitePoint = WhitePointTargets.D_Cinema;
					this.GamutTarget = GamutPrimarySet.DCI_P3;
					this.EOTF = GammaFormulas.PowerFunction;
					this.Gamma = 2.6;
					break;
				case CalibrationIntent.Camera_2200:
					this.White.WhitePoint = WhitePointTargets._2200;
					this.GamutTarget = GamutPrimarySet.Rec709_sRGB;
					this.EOTF = GammaFormulas.PowerFunction;
					this.Gamma = 2.2;
					break;
				case CalibrationIntent.Custom:
					this.White.WhitePoint = WhitePointTargets.D65;
					this.GamutTarget = GamutPrimarySet.Rec709_sRGB;
					this.EOTF = GammaFormulas.ITU_BT1886;
					break;
				case CalibrationIntent.Panel_Gamma18:
					this.White.WhitePoint = WhitePointTargets.D65;
					this.GamutTarget = GamutPrimarySet.Rec709_sRGB;
					this.EOTF = GammaFormulas.PowerFunction;
					this.Gamma = 1.8;
					break;
				case CalibrationIntent.PQ_HDR10:
					this.White.WhitePoint = WhitePointTargets.D65;
					this.GamutTarget = GamutPrimarySet.Rec709_sRGB;
					this.EOTF = GammaFormulas.ST_2084_HDR;
					break;
				default:
					throw new ArgumentOutOfRangeException("intent",
					                                      intent.ToString() + " not defined for targets.");
			}
			this.Intent = intent;
		}

		/// <summary>
		/// Specifies the target parameters of the calibration.
		/// </summary>
		/// <param name="targetSet"><see cref="ICalibrationTargetSet"/> object specifying calibration target parameters.</param>
		public void CopyTargetsFrom(ICalibrationTargetSet targetSet)
		{
			// Only the targets, backlight time and name are taken; calibration state, profile ID,
			// date and results stay as they were.
			this.UseNativeGamut = targetSet.UseNativeGamut;
			// A new WhiteTarget is made so this set does not share the source's white object, and
			// the gamut is rebuilt from its XML form instead of taking the source's object.
			this.White = new WhiteTarget(targetSet.White);
			this.GamutTarget = GamutPrimarySet.GetResoteredGamutSet(targetSet.GamutTarget.GetXML());

			this.EOTF = targetSet.EOTF;
			this.Gamma = targetSet.Gamma;
			this.TargetNits = targetSet.TargetNits;
			this.Intent = targetSet.Intent;
			this.BacklightCalibrationTime = targetSet.BacklightCalibrationTime;
			this.Name = targetSet.Name;
		}

		public void SetBacklightTime(uint backlightTime)
		{
			// Not done by calibrator. 
			this.BacklightCalibrationTime = 0;
		}

		public void CopyFrom(XML_CalibrationSet updatedProfile)
		{
			// Every field is taken from updatedProfile. The white target, matrix, ramp, DDC
			// dictionary and ICC array are assigned by reference, so both sets then share those
			// objects and a change made through one shows in the other.
			this.IsCalibrated = updatedProfile.IsCalibrated;
			this.Name = updatedProfile.Name;
			this.ProfileID = updatedProfile.ProfileID;
			this.CalibrationDate = updatedProfile.CalibrationDate;

			this.BacklightCalibrationTime = updatedProfile.BacklightCalibrationTime;
			this.UseNativeGamut = updatedProfile.UseNativeGamut;
			this.White = updatedProfile.White;
			this.GamutTarget = updatedProfile.GamutTarget;

			this.EOTF = updatedProfile.EOTF;
			this.Gamma = updatedProfile.Gamma;
			this.TargetNits = updatedProfile.TargetNits;
			this.Intent = updatedProfile.Intent;

			this.Matrix_XML = updatedProfile.Matrix_XML;
			this.PostRamp_XML = updatedProfile.PostRamp_XML;
			this.DDC_Controls = updatedProfile.DDC_Controls;
			this.ICC_Data = updatedProfile.ICC_Data;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
