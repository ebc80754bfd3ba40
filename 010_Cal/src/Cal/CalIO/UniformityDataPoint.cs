/*
 * Wraps a measured point so it can be compared with up to three neighbouring uniformity points
 * (right, bottom and center), and keeps a DeltaEs result for each neighbour current as the
 * measurements change. Each neighbour setter moves an event subscription from the old neighbour's
 * data to the new one and then recomputes that neighbour's result. A change to this point's own
 * data recomputes all three results. The many ToCenter, ToRight and ToBottom properties read one
 * formula out of those stored results whenever they are read. The rest of the code holds small
 * value types for absolute and normalised tristimulus values, chromaticity, ICtCp, LMS, linear and
 * stimulus RGB, and an abstract RGB to XYZ converter.
 */
using Cal;
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace Cal.CalIO
{
	/// <summary>
	/// Holds its own copy of the measured point's colour space and indices, built through the base
	/// constructor, and keeps a reference to the source point so its label can be mirrored.
	/// </summary>
	public class UniformityDataPoint : MeasureDataPoint
	{
		/// <summary>
		/// Source point passed to the constructor. Its PropertyChanged subscription is removed and
		/// the field is cleared in Dispose.
		/// </summary>
		private MeasureDataPoint containtedDataPoint;

		private UniformityDataPoint _RightPoint;

		private UniformityDataPoint _BottomPoint;

		private UniformityDataPoint _CenterPoint;

		private DeltaEs _Right_dEs;

		private DeltaEs _Bottom_dEs;

		private DeltaEs _Center_dEs;

		private Color _UniformityColor;

		/// <summary>
		/// These two statics are built through NonColorspacePropertyNames, which fills its backing
		/// field on demand. This lets them run safely during static initialisation, whatever the
		/// order of the fields.
		/// </summary>
		public static readonly string[] ColorspacePropertyNames = GetPropertyNames();

		public static readonly PropertyInfo[] ColorspaceProperties = GetProperties();

		/// <summary>
		/// Lazy cache for NonColorspacePropertyNames. It stays null until the getter first runs.
		/// </summary>
		protected static string[] _UniformityNonColorspacePropertyNames;

		public static string[] NonColorspacePropertyNames
		{
			get
			{
				if (_UniformityNonColorspacePropertyNames == null)
				{
					// The six neighbour and delta E property names come first, followed by the
					// base class's non-colour-space names. The combined array is what gets removed
					// from the reflected property lists.
					List<string> list = new List<string>(new string[6]
					{
						"RightPoint",
						"BottomPoint",
						"CenterPoint",
						"Right_dEs",
						"Bottom_dEs",
						"Center_dEs"
					});
					list.AddRange(MeasureDataPoint.NonColorspacePropertyNames);
					_UniformityNonColorspacePropertyNames = list.ToArray();
				}
				return _UniformityNonColorspacePropertyNames;
			}
		}

		internal MeasureDataPoint ContaintedDataPoint => containtedDataPoint;

		private static string[] GetPropertyNames()
		{
			// Same filtering as GetProperties, done on names instead. It keeps the ordering from
			// GetSortedPropList, so both arrays list their entries in the same order.
			List<string> list = GetSortedPropList().Select((PropertyInfo prop) => prop.Name).ToList();
			string[] nonColorspacePropertyNames = NonColorspacePropertyNames;
			foreach (string item in nonColorspacePropertyNames)
			{
				if (list.Contains(item))
				{
					list.Remove(item);
				}
			}
			string.Join(",", list.ToArray());
			return list.ToArray();
		}

		private static PropertyInfo[] GetProperties()
		{
			// Removes every property whose name is in NonColorspacePropertyNames. Names that match
			// no property are skipped, because FirstOrDefault returns null for them.
			List<PropertyInfo> sortedPropList = GetSortedPropList();
			string[] nonColorspacePropertyNames = NonColorspacePropertyNames;
			foreach (string tempName in nonColorspacePropertyNames)
			{
				PropertyInfo propertyInfo = sortedPropList.FirstOrDefault((PropertyInfo b) => b.Name == tempName);
				if (propertyInfo != null)
				{
					sortedPropList.Remove(propertyInfo);
				}
			}
			return sortedPropList.ToArray();
		}

		private static List<PropertyInfo> GetSortedPropList()
		{
			// Reorders the reflected public properties into two groups. Properties named in
			// MeasureDataPoint.ColorspacePropertyNames keep their reflection order at the front.
			// Every other property is removed and appended, so each keeps its relative order at
			// the end. Example: reflected [A, B, C], where only B is not a colour-space name,
			// gives [A, C, B].
			List<PropertyInfo> properties = typeof(UniformityDataPoint).GetProperties().ToList();
			List<PropertyInfo> sortedProperties = new List<PropertyInfo>(properties);
			foreach (PropertyInfo prop in properties)
			{
				if (!MeasureDataPoint.ColorspacePropertyNames.Any((string propName) => propName == prop.Name))
				{
					sortedProperties.Remove(prop);
					sortedProperties.Add(prop);
				}
			}
			return sortedProperties;
		}

		public UniformityDataPoint(MeasureDataPoint dataPoint)
			: base(dataPoint.colorSpace, dataPoint.PatternIndex, dataPoint.ColorspaceIndex, true)
		{
			// A later change to this point's own derived XYZ recomputes the results against all
			// three neighbours.
			data.XYZ_Derived_Updated += LocalPointUpdated;
			containtedDataPoint = dataPoint;
			// Only the Label change is mirrored from the source point. Other source properties are
			// not forwarded.
			containtedDataPoint.PropertyChanged += dataPoint_PropertyChanged;
			base.Label = containtedDataPoint.Label;
			UniformityColor = data.PC_Color;
		}

		private void dataPoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Label")
			{
				base.Label = containtedDataPoint.Label;
			}
		}

		/// <summary>
		/// Setting a different neighbour unsubscribes from the old neighbour's data and subscribes
		/// to the new one, raises the change, and then recomputes Right_dEs. Assigning the same
		/// instance again does nothing, because the comparison is by reference. Assigning null
		/// clears Right_dEs.
		/// </summary>
		public UniformityDataPoint RightPoint
		{
			get
			{
				return _RightPoint;
			}
			set
			{
				if (value != _RightPoint)
				{
					if (_RightPoint != null)
					{
						_RightPoint.data.XYZ_Derived_Updated -= UpdateRightPointDe;
					}
					_RightPoint = value;
					if (_RightPoint != null)
					{
						_RightPoint.data.XYZ_Derived_Updated += UpdateRightPointDe;
					}
					OnPropertyChanged("RightPoint");
					UpdateRightPointDe();
				}
			}
		}

		/// <summary>
		/// Works like RightPoint, but drives Bottom_dEs.
		/// </summary>
		public UniformityDataPoint BottomPoint
		{
			get
			{
				return _BottomPoint;
			}
			set
			{
				if (value != _BottomPoint)
				{
					if (_BottomPoint != null)
					{
						_BottomPoint.data.XYZ_Derived_Updated -= UpdateBottomPointDe;
					}
					_BottomPoint = value;
					if (_BottomPoint != null)
					{
						_BottomPoint.data.XYZ_Derived_Updated += UpdateBottomPointDe;
					}
					OnPropertyChanged("BottomPoint");
					UpdateBottomPointDe();
				}
			}
		}

		/// <summary>
		/// Works like RightPoint, but drives Center_dEs.
		/// </summary>
		public UniformityDataPoint CenterPoint
		{
			get
			{
				return _CenterPoint;
			}
			set
			{
				if (value != _CenterPoint)
				{
					if (_CenterPoint != null)
					{
						_CenterPoint.data.XYZ_Derived_Updated -= UpdateCenterPointDe;
					}
					_CenterPoint = value;
					if (_CenterPoint != null)
					{
						_CenterPoint.data.XYZ_Derived_Updated += UpdateCenterPointDe;
					}
					OnPropertyChanged("CenterPoint");
					UpdateCenterPointDe();
				}
			}
		}

		/// <summary>
		/// Raises PropertyChanged only when a different instance (or null) is stored. Recomputing
		/// after any event therefore notifies listeners each time, because GetDeltaE builds a new
		/// object on every call.
		/// </summary>
		public DeltaEs Right_dEs
		{
			get
			{
				return _Right_dEs;
			}
			set
			{
				if (value != _Right_dEs)
				{
					_Right_dEs = value;
					OnPropertyChanged("Right_dEs");
				}
			}
		}

		public DeltaEs Bottom_dEs
		{
			get
			{
				return _Bottom_dEs;
			}
			set
			{
				if (value != _Bottom_dEs)
				{
					_Bottom_dEs = value;
					OnPropertyChanged("Bottom_dEs");
				}
			}
		}

		public DeltaEs Center_dEs
		{
			get
			{
				return _Center_dEs;
			}
			set
			{
				if (value != _Center_dEs)
				{
					_Center_dEs = value;
					OnPropertyChanged("Center_dEs");
				}
			}
		}

		/// <summary>
		/// Set once in the constructor from the data's PC_Color. It raises PropertyChanged only
		/// when the colour actually differs.
		/// </summary>
		public Color UniformityColor
		{
			get
			{
				return _UniformityColor;
			}
			set
			{
				if (value != _UniformityColor)
				{
					_UniformityColor = value;
					OnPropertyChanged("UniformityColor");
				}
			}
		}

		/// <summary>
		/// Handler for this point's own data changes. The three recomputations are independent, so
		/// their order does not matter.
		/// </summary>
		private void LocalPointUpdated(object sender, EventArgs e)
		{
			UpdateRightPointDe();
			UpdateBottomPointDe();
			UpdateCenterPointDe();
		}

		/// <summary>
		/// These three event adapters pass a neighbour's data change on to the matching
		/// parameterless recomputation.
		/// </summary>
		private void UpdateRightPointDe(object sender, EventArgs e)
		{
			UpdateRightPointDe();
		}

		private void UpdateBottomPointDe(object sender, EventArgs e)
		{
			UpdateBottomPointDe();
		}

		private void UpdateCenterPointDe(object sender, EventArgs e)
		{
			UpdateCenterPointDe();
		}

		private void UpdateRightPointDe()
		{
			if (RightPoint != null)
			{
				Right_dEs = GetDeltaE(RightPoint);
			}
			else
			{
				Right_dEs = null;
			}
		}

		private void UpdateBottomPointDe()
		{
			if (BottomPoint != null)
			{
				Bottom_dEs = GetDeltaE(BottomPoint);
			}
			else
			{
				Bottom_dEs = null;
			}
		}

		private void UpdateCenterPointDe()
		{
			// No null check is needed here, because GetDeltaE itself returns null for a missing
			// neighbour.
			Center_dEs = GetDeltaE(CenterPoint);
		}

		/// <summary>
		/// The reference is always this point's normalised XnYnZn. The comparison is the
		/// neighbour's normalised values only when both points are set; otherwise this point is
		/// compared with its own values. maxY turns normalised values back into absolute ones, for
		/// example Y = 120 with Yn = 0.6 gives 200. It is taken from the neighbour when both points
		/// are set. The white point comes from the colour space's gamut options.
		/// </summary>
		private DeltaEs GetDeltaE(UniformityDataPoint comparePoint)
		{
			if (comparePoint == null)
			{
				return null;
			}
			XnYnZn reference = new XnYnZn(data.Xn, data.Yn, data.Zn);
			double maxY;
			XnYnZn comparison;
			if (comparePoint != null && comparePoint.IsSet && IsSet)
			{
				comparison = new XnYnZn(comparePoint.data.Xn, comparePoint.data.Yn, comparePoint.data.Zn);
				maxY = comparePoint.data.Y / comparePoint.data.Yn;
			}
			else
			{
				comparison = new XnYnZn(data.Xn, data.Yn, data.Zn);
				maxY = data.Y / data.Yn;
			}
			return new DeltaEs(reference, comparison, colorSpace.CS_Options.GamutCoordinates.White, maxY);
		}

		/// <summary>
		/// Runs the base disposal first, then detaches from the source point. Setting each
		/// neighbour to null goes through its setter, which unsubscribes from that neighbour's data
		/// and clears the matching delta E result.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (containtedDataPoint != null)
			{
				containtedDataPoint.PropertyChanged -= dataPoint_PropertyChanged;
				containtedDataPoint = null;
			}
			CenterPoint = null;
			RightPoint = null;
			BottomPoint = null;
		}

		/// <summary>
		/// Each property picks one formula out of the stored DeltaEs on every read; nothing is
		/// cached per formula. The 720 variants pass DeltaEFormulas.de_ITP.
		/// </summary>
		public double ToCenter_dE76_LUV => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE76_LUV);

		public double ToCenter_dE76_Lab => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE76_Lab);

		public double ToCenter_dE94 => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE94);

		public double ToCenter_dE94_L => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE94_L);

		public double ToCenter_dE94_H => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE94_H);

		public double ToCenter_dE94_C => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE94_C);

		public double ToCenter_Signed_dE94_L => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.Signed_dE94_L);

		public double ToCenter_Signed_dE94_C => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.Signed_dE94_C);

		public double ToCenter_Signed_dE94_H => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.Signed_dE94_H);

		public double ToCenter_dE2000 => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE2000);

		public double ToCenter_dE_ICtCp_240 => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE_ICtCp_240);

		public double ToCenter_dE_ICtCp_720 => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.de_ITP);

		public double ToCenter_dE_JND => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE_JND);

		public double ToCenter_Signed_dE_JND => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.Signed_dE_JND);

		public double ToCenter_dEMax => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE_Max);

		public double ToCenter_dEuv => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dEuv);

		public double ToCenter_dEuvDiff => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dEuvDiff);

		public double ToCenter_dE_uv_TG18 => DeltaEs.GetDE(Center_dEs, DeltaEFormulas.dE_uv_TG18);

		public double ToRight_dE76_LUV => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE76_LUV);

		public double ToRight_dE76_Lab => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE76_Lab);

		public double ToRight_dE94 => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE94);

		public double ToRight_dE94_L => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE94_L);

		public double ToRight_dE94_H => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE94_H);

		public double ToRight_dE94_C => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE94_C);

		public double ToRight_Signed_dE94_L => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.Signed_dE94_L);

		public double ToRight_Signed_dE94_C => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.Signed_dE94_C);

		public double ToRight_Signed_dE94_H => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.Signed_dE94_H);

		public double ToRight_dE2000 => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE2000);

		public double ToRight_dE_ICtCp_240 => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE_ICtCp_240);

		public double ToRight_dE_ICtCp_720 => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.de_ITP);

		public double ToRight_dE_JND => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE_JND);

		public double ToRight_Signed_dE_JND => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.Signed_dE_JND);

		public double ToRight_dEMax => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE_Max);

		public double ToRight_dEuv => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dEuv);

		public double ToRight_dEuvDiff => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dEuvDiff);

		public double ToRight_dE_uv_TG18 => DeltaEs.GetDE(Right_dEs, DeltaEFormulas.dE_uv_TG18);

		public double ToBottom_dE76_LUV => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE76_LUV);

		public double ToBottom_dE76_Lab => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE76_Lab);

		public double ToBottom_dE94 => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE94);

		public double ToBottom_dE94_L => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE94_L);

		public double ToBottom_dE94_H => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE94_H);

		public double ToBottom_dE94_C => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE94_C);

		public double ToBottom_Signed_dE94_L => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.Signed_dE94_L);

		public double ToBottom_Signed_dE94_C => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.Signed_dE94_C);

		public double ToBottom_Signed_dE94_H => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.Signed_dE94_H);

		public double ToBottom_dE2000 => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE2000);

		public double ToBottom_dE_ICtCp_240 => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE_ICtCp_240);

		public double ToBottom_dE_ICtCp_720 => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.de_ITP);

		public double ToBottom_dE_JND => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE_JND);

		public double ToBottom_Signed_dE_JND => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.Signed_dE_JND);

		public double ToBottom_dEMax => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE_Max);

		public double ToBottom_dEuv => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dEuv);

		public double ToBottom_dEuvDiff => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dEuvDiff);

		public double ToBottom_dE_uv_TG18 => DeltaEs.GetDE(Bottom_dEs, DeltaEFormulas.dE_uv_TG18);
	}
	/// <summary>
	/// Converts a stimulus RGB into a target normalised XYZ using the derived classes'
	/// linearisation and matrix steps. OnPropertyChanged is there for derived classes to use.
	/// </summary>
	internal abstract class Base_RGB_XYZ : IRGB_XYZ_Converter, System.ComponentModel.INotifyPropertyChanged
	{
		public abstract LinearRGB GetLinearFromStimulus(StimulusRGB rgbInput, double targetMinY, double targetMaxY);

		public abstract XnYnZn Convert_LinearRGB_To_XYZ(LinearRGB rgb);

		public abstract LinearRGB Convert_XYZ_To_LinearRGB(XnYnZn input);

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Keeps the chromaticity of the converted colour but lifts its luminance onto the target
		/// range. The result floors at targetMinY/targetMaxY and reaches 1 at full scale. Example:
		/// min 0.1 and max 100 give floor 0.001 and range 0.999, so a converted Yn of 0.5 becomes
		/// 0.5005, and X and Z are then rebuilt from x, y and that Yn.
		/// </summary>
		public void GetTargetXYZ_FromStimulus(StimulusRGB rgbInput, double targetMinY, double targetMaxY, out XnYnZn targetXnYnZn)
		{
			double floorYn = targetMinY / targetMaxY;
			double rangeYn = 1.0 - floorYn;
			LinearRGB rgb = GetLinearFromStimulus(rgbInput, targetMinY, targetMaxY);
			XnYnZn xnYnZn = Convert_LinearRGB_To_XYZ(rgb);
			double yn = xnYnZn.Yn;
			Formulas.xyz(xnYnZn.Xn, xnYnZn.Yn, xnYnZn.Zn, out var x, out var y, out var _);
			double X;
			double Z;
			double liftedYn = yn * rangeYn + floorYn;
			Formulas.XZ(x, y, liftedYn, out X, out Z);
			targetXnYnZn = new XnYnZn(X, liftedYn, Z);
		}

		/// <summary>
		/// Convenience form that returns the result of the out-parameter overload.
		/// </summary>
		public XnYnZn GetTargetXYZ_FromStimulus(StimulusRGB rgbInput, double targetMinY, double targetMaxY)
		{
			GetTargetXYZ_FromStimulus(rgbInput, targetMinY, targetMaxY, out XnYnZn targetXnYnZn);
			return targetXnYnZn;
		}

		public abstract StimulusRGB Convert_LinearRGB_To_StimulusRGB(LinearRGB input);

		public abstract LinearRGB Convert_StimulusRGB_To_LinearRGB(StimulusRGB input);

		protected void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
	/// <summary>
	/// Absolute tristimulus value. IR1 and IR2 are carried along but take no part in equality or
	/// hashing.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XYZ : IXYZ, IEquatable<IXYZ>
	{
		public double X { get; private set; }

		public double Y { get; private set; }

		public double Z { get; private set; }

		public double IR1 { get; private set; }

		public double IR2 { get; private set; }

		public XYZ(double X, double Y, double Z)
		{
			this = default(XYZ);
			this.X = X;
			this.Y = Y;
			this.Z = Z;
		}

		/// <summary>
		/// Scales normalised values back to absolute ones. For example, Xn 0.95 with maxY 100 gives
		/// X 95.
		/// </summary>
		public XYZ(IXnYnZn normalizedXYZ, double maxY)
		{
			this = default(XYZ);
			X = normalizedXYZ.Xn * maxY;
			Y = normalizedXYZ.Yn * maxY;
			Z = normalizedXYZ.Zn * maxY;
		}

		public XYZ(IxyY xyY)
		{
			X = xyY.X;
			Y = xyY.Y;
			Z = xyY.Z;
			IR1 = 0.0;
			IR2 = 0.0;
		}

		/// <summary>
		/// Equality compares X, Y and Z exactly as doubles, so values that differ only by rounding
		/// count as unequal.
		/// </summary>
		public static bool operator ==(XYZ lhObj, XYZ rhObj)
		{
			if ((object)lhObj == null || (object)rhObj == null)
			{
				return (object)lhObj == (object)rhObj;
			}
			if (lhObj.X == rhObj.X && lhObj.Y == rhObj.Y && lhObj.Z == rhObj.Z)
			{
				return true;
			}
			return false;
		}

		public static bool operator !=(XYZ lhObj, XYZ rhObj)
		{
			return !(lhObj == rhObj);
		}

		public static XYZ operator +(XYZ lhObj, XYZ rhObj)
		{
			return new XYZ(lhObj.X + rhObj.X, lhObj.Y + rhObj.Y, lhObj.Z + rhObj.Z);
		}

		public static XYZ operator -(XYZ lhObj, XYZ rhObj)
		{
			return new XYZ(lhObj.X - rhObj.X, lhObj.Y - rhObj.Y, lhObj.Z - rhObj.Z);
		}

		public override bool Equals(object obj)
		{
			if (obj is XYZ)
			{
				return this == (XYZ)obj;
			}
			return false;
		}

		/// <summary>
		/// The XOR hash is consistent with the equality operator, because both use only X, Y and Z.
		/// </summary>
		public override int GetHashCode()
		{
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}

		public bool Equals(IXYZ other)
		{
			if (other == null)
			{
				return false;
			}
			return X == other.X && Y == other.Y && Z == other.Z;
		}
	}
	/// <summary>
	/// Normalised tristimulus value, where white Y is 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XnYnZn : IXnYnZn, IEquatable<IXnYnZn>
	{
		public double Xn { get; private set; }

		public double Yn { get; private set; }

		public double Zn { get; private set; }

		/// <summary>
		/// Any component that fails IsARealNumber is left at 0 from the default initialisation, so
		/// the struct never stores such a component from this constructor.
		/// </summary>
		public XnYnZn(double Xn, double Yn, double Zn)
		{
			this = default(XnYnZn);
			if (Xn.IsARealNumber())
			{
				this.Xn = Xn;
			}
			if (Yn.IsARealNumber())
			{
				this.Yn = Yn;
			}
			if (Zn.IsARealNumber())
			{
				this.Zn = Zn;
			}
		}

		/// <summary>
		/// Copies the point's normalised values directly, without the real-number filtering of the
		/// first constructor.
		/// </summary>
		public XnYnZn(MeasureDataPoint point)
		{
			this = default(XnYnZn);
			Xn = point.Xn;
			Yn = point.Yn;
			Zn = point.Zn;
		}

		/// <summary>
		/// The values are normalised only when maxY is a real, nonzero number. Otherwise every
		/// component stays 0.
		/// </summary>
		public XnYnZn(IXYZ XYZ_Data, double maxY)
		{
			this = default(XnYnZn);
			if (maxY.IsARealNumber() && maxY != 0.0)
			{
				if (Xn.IsARealNumber())
				{
					Xn = XYZ_Data.X / maxY;
				}
				if (Yn.IsARealNumber())
				{
					Yn = XYZ_Data.Y / maxY;
				}
				if (Zn.IsARealNumber())
				{
					Zn = XYZ_Data.Z / maxY;
				}
			}
		}

		public XnYnZn(double X, double Y, double Z, double maxY)
		{
			this = default(XnYnZn);
			if (maxY.IsARealNumber() && maxY != 0.0)
			{
				if (Xn.IsARealNumber())
				{
					Xn = X / maxY;
				}
				if (Yn.IsARealNumber())
				{
					Yn = Y / maxY;
				}
				if (Zn.IsARealNumber())
				{
					Zn = Z / maxY;
				}
			}
		}

		public static bool operator ==(XnYnZn lhObj, XnYnZn rhObj)
		{
			if ((object)lhObj == null || (object)rhObj == null)
			{
				return (object)lhObj == (object)rhObj;
			}
			if (lhObj.Xn == rhObj.Xn && lhObj.Yn == rhObj.Yn && lhObj.Zn == rhObj.Zn)
			{
				return true;
			}
			return false;
		}

		public static bool operator !=(XnYnZn lhObj, XnYnZn rhObj)
		{
			return !(lhObj == rhObj);
		}

		public override bool Equals(object obj)
		{
			if (obj is XnYnZn)
			{
				return this == (XnYnZn)obj;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Xn.GetHashCode() ^ Yn.GetHashCode() ^ Zn.GetHashCode();
		}

		public bool Equals(IXnYnZn other)
		{
			if (other == null)
			{
				return false;
			}
			return other.Xn == Xn && other.Yn == Yn && other.Zn == Zn;
		}

		/// <summary>
		/// Rebuilds X and Z from chromaticity x, y at the given normalised luminance Yn, then
		/// passes them through the filtering constructor.
		/// </summary>
		public static XnYnZn From_xyYn(double x, double y, double Yn)
		{
			Formulas.XZ(x, y, Yn, out var X, out var Z);
			return new XnYnZn(X, Yn, Z);
		}
	}
	/// <summary>
	/// Mutable intensity and chroma triple.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ICtCp
	{
		public double I { get; set; }

		public double Ct { get; set; }

		public double Cp { get; set; }

		public ICtCp(double I, double Ct, double Cp)
		{
			this = default(ICtCp);
			this.I = I;
			this.Ct = Ct;
			this.Cp = Cp;
		}

		/// <summary>
		/// Undoes a scaling. Each component is divided by 240, and Ct is also divided by 0.5.
		/// Example: (240, 120, 240) becomes (1, 1, 1).
		/// </summary>
		public static ICtCp FromScaled240(double I, double Ct, double Cp)
		{
			return new ICtCp(I / 240.0 / 1.0, Ct / 240.0 / 0.5, Cp / 240.0 / 1.0);
		}

		/// <summary>
		/// Same shape as FromScaled240 with 720 as the divisor. Example: (720, 360, 720) becomes
		/// (1, 1, 1).
		/// </summary>
		public static ICtCp FromScaled720(double I, double Ct, double Cp)
		{
			return new ICtCp(I / 720.0 / 1.0, Ct / 720.0 / 0.5, Cp / 720.0 / 1.0);
		}
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct LMS
	{
		public double L { get; set; }

		public double M { get; set; }

		public double S { get; set; }

		public LMS(double L, double M, double S)
		{
			this = default(LMS);
			this.L = L;
			this.M = M;
			this.S = S;
		}
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct StimulusLMS
	{
		public double L { get; set; }

		public double M { get; set; }

		public double S { get; set; }

		public StimulusLMS(double L, double M, double S)
		{
			this = default(StimulusLMS);
			this.L = L;
			this.M = M;
			this.S = S;
		}
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct LinearRGB
	{
		public double LinearRed { get; private set; }

		public double LinearGreen { get; private set; }

		public double LinearBlue { get; private set; }

		public LinearRGB(double r, double g, double b)
		{
			this = default(LinearRGB);
			LinearRed = r;
			LinearGreen = g;
			LinearBlue = b;
		}

		/// <summary>
		/// Scales all three channels by the largest channel only when that channel exceeds 1.
		/// Example: (2, 1, 0.5) becomes (1, 0.5, 0.25), while (0.8, 0.2, 0.1) is left as it is.
		/// Because this mutates a struct, calling it on a copy, such as a property's return value,
		/// leaves the original unchanged.
		/// </summary>
		public void NormalizeOver1()
		{
			double largest = Math.Max(LinearRed, Math.Max(LinearGreen, LinearBlue));
			if (largest > 1.0)
			{
				LinearRed /= largest;
				LinearGreen /= largest;
				LinearBlue /= largest;
			}
		}

		public override string ToString()
		{
			// The format "0.00##" keeps two to four decimals. For example, 0.5 prints as 0.50 and
			// 0.123456 prints as 0.1235.
			return LinearRed.ToString("0.00##") + ", " + LinearGreen.ToString("0.00##") + ", " + LinearBlue.ToString("0.00##");
		}
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct StimulusRGB
	{
		public double StimulusRed { get; private set; }

		public double StimulusGreen { get; private set; }

		public double StimulusBlue { get; private set; }

		public StimulusRGB(double r, double g, double b)
		{
			this = default(StimulusRGB);
			StimulusRed = r;
			StimulusGreen = g;
			StimulusBlue = b;
		}

		/// <summary>
		/// Converts each integer channel with the same 8-bit and video flags, so all three channels
		/// share one code range.
		/// </summary>
		public StimulusRGB(ushort r, ushort g, ushort b, bool is8Bit, bool isVideo)
		{
			this = default(StimulusRGB);
			StimulusRed = Utility.GetPercentActualFromBit(r, is8Bit, isVideo);
			StimulusGreen = Utility.GetPercentActualFromBit(g, is8Bit, isVideo);
			StimulusBlue = Utility.GetPercentActualFromBit(b, is8Bit, isVideo);
		}

		/// <summary>
		/// Applies the gamma formula's EOTF to each channel independently, with the same minY and
		/// maxY for all three.
		/// </summary>
		public LinearRGB GetLinear(IGammaFormula formula, double minY, double maxY)
		{
			double linearRed = formula.EOTF(StimulusRed, minY, maxY);
			double linearGreen = formula.EOTF(StimulusGreen, minY, maxY);
			double linearBlue = formula.EOTF(StimulusBlue, minY, maxY);
			return new LinearRGB(linearRed, linearGreen, linearBlue);
		}

		public static bool operator ==(StimulusRGB lhObj, StimulusRGB rhObj)
		{
			if ((object)lhObj == null || (object)rhObj == null)
			{
				return (object)lhObj == (object)rhObj;
			}
			if (lhObj.StimulusRed == rhObj.StimulusRed && lhObj.StimulusGreen == rhObj.StimulusGreen && lhObj.StimulusBlue == rhObj.StimulusBlue)
			{
				return true;
			}
			return false;
		}

		public static bool operator !=(StimulusRGB lhObj, StimulusRGB rhObj)
		{
			return !(lhObj == rhObj);
		}

		public override bool Equals(object obj)
		{
			if (obj is StimulusRGB)
			{
				return this == (StimulusRGB)obj;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return StimulusRed.GetHashCode() ^ StimulusGreen.GetHashCode() ^ StimulusBlue.GetHashCode();
		}
	}

	/// <summary>
	/// An absolute reading X, Y, Z with its chromaticity x, y.
	/// </summary>
	public class XYZ_xy : IXYZ, IEquatable<IXYZ>, INotifyPropertyChanged
	{
		public XYZ_xy()
			: this(0, 0, 0)
		{
		}

		/// <summary>
		/// Chromaticity is computed once here. The private setters mean x and y always match the X,
		/// Y and Z passed in.
		/// </summary>
		public XYZ_xy(double X, double Y, double Z)
		{
			this.X = X;
			this.Y = Y;
			this.Z = Z;
			Formulas.xyz(X, Y, Z, out double x, out double y, out _);
			this.x = x;
			this.y = y;
		}

		public double X { get; private set; }

		public double Y { get; private set; }

		public double Z { get; private set; }

		public double x { get; private set; }

		public double y { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public bool Equals(IXYZ other)
		{
			// Equality ignores x and y, since they are derived from X, Y and Z.
			return other != null && X == other.X && Y == other.Y && Z == other.Z;
		}
	}

	/// <summary>
	/// A normalised (white Y = 1) tristimulus value with its chromaticity x, y.
	/// </summary>
	public class XnYnZn_xy : IXnYnZn, IxyYn, IEquatable<IXnYnZn>
	{
		/// <summary>
		/// As in XYZ_xy, chromaticity is derived once from the values given.
		/// </summary>
		public XnYnZn_xy(double Xn, double Yn, double Zn)
		{
			this.Xn = Xn;
			this.Yn = Yn;
			this.Zn = Zn;
			Formulas.xyz(Xn, Yn, Zn, out double x, out double y, out _);
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Normalises an absolute X, Y, Z by maxY.
		/// </summary>
		public XnYnZn_xy(double X, double Y, double Z, double maxY)
			: this(X / maxY, Y / maxY, Z / maxY)
		{
		}

		public XnYnZn_xy(IXnYnZn point)
			: this(point.Xn, point.Yn, point.Zn)
		{
		}

		/// <summary>
		/// These explicit setters write only the named value. Setting Yn through IxyYn does not
		/// rebuild Xn, Zn, x or y, so the stored values can stop agreeing with each other.
		/// </summary>
		double IxyYn.x { get { return x; } set { x = value; } }

		double IxyYn.y { get { return y; } set { y = value; } }

		double IxyYn.Yn { get { return Yn; } set { Yn = value; } }

		public double Xn { get; private set; }

		public double Yn { get; private set; }

		public double Zn { get; private set; }

		public double x { get; private set; }

		public double y { get; private set; }

		public bool Equals(IXnYnZn other)
		{
			// Compares the normalised tristimulus values exactly and ignores the derived
			// chromaticity.
			return other != null && Xn == other.Xn && Yn == other.Yn && Zn == other.Zn;
		}
	}
}
