/*
 * Wraps one CalculationPoint, fetched from an IColorspace by an encoded RGB index or a raw index,
 * and exposes its measured values, targets and reductions as read-through properties that compute
 * nothing themselves. SetupDataPoint subscribes to five events on that point. Each event is turned
 * into a batch of PropertyChanged notifications, and XYZ and target changes also raise
 * MeasurementUpdated, so bound views re-read the shared point. Measurable wrappers add a reference
 * to the point; Dispose(true) releases it and removes the subscriptions. Static reflection tables
 * let callers address properties by metadata, and equality compares the colorspace reference and
 * Index.
 */
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// Implements INotifyPropertyChanged by forwarding rather than storing: nearly every public
    /// value is read from data at get time, so a value only looks fresh to a binding when one of
    /// the notification batches below names it.
    /// </summary>
    public class MeasureDataPoint : IMeasurePoint, INotifyPropertyChanged, IMeasureDataPointInfo, System.IDisposable, IDefineMyColor
    {
        /// <summary>
        /// This class stores measure data and reductions of measure data in 1 point that can be shared between binding variables 
        /// and calculation consumers. The reductions are read from the underlying calculation point when you get them.
        /// </summary>

        #region Static Fields
        public static readonly PropertyInfo Target_L_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_L");
        /// <summary>
        /// Each field is found by name with First. If the named property is renamed or removed,
        /// First throws while the static fields initialise, and the type becomes unusable
        /// (TypeInitializationException) from its first use.
        /// </summary>
        public static readonly PropertyInfo Target_a_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_a");
        public static readonly PropertyInfo Target_b_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_b");
        public static readonly PropertyInfo Target_U_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_U");
        public static readonly PropertyInfo Target_V_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_V");
        public static readonly PropertyInfo Target_Y_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Y");
        public static readonly PropertyInfo Target_x_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_x");
        public static readonly PropertyInfo Target_y_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_y");
        public static readonly PropertyInfo Target_u_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_u");
        public static readonly PropertyInfo Target_v_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_v");
        public static readonly PropertyInfo Target_Xn_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Xn");
        public static readonly PropertyInfo Target_Yn_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Yn");
        public static readonly PropertyInfo Target_Zn_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Zn");
        public static readonly PropertyInfo Target_X_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_X");
        public static readonly PropertyInfo Target_Z_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Z");
        public static readonly PropertyInfo Target_Linear_Red_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Linear_Red");
        public static readonly PropertyInfo Target_Linear_Green_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Linear_Green");
        public static readonly PropertyInfo Target_Linear_Blue_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Target_Linear_Blue");
        public static readonly PropertyInfo Red_StimulusPercent_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Red_StimulusPercent");
        public static readonly PropertyInfo Green_StimulusPercent_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Green_StimulusPercent");
        public static readonly PropertyInfo Blue_StimulusPercent_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Blue_StimulusPercent");
        public static readonly PropertyInfo L_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "L");
        public static readonly PropertyInfo a_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "a");
        public static readonly PropertyInfo b_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "b");
        public static readonly PropertyInfo U_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "U");
        public static readonly PropertyInfo V_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "V");
        public static readonly PropertyInfo Y_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Y");
        public static readonly PropertyInfo x_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "x");
        public static readonly PropertyInfo y_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "y");
        public static readonly PropertyInfo u_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "u");
        public static readonly PropertyInfo v_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "v");
        public static readonly PropertyInfo Xn_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Xn");
        public static readonly PropertyInfo Yn_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Yn");
        public static readonly PropertyInfo Zn_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Zn");
        public static readonly PropertyInfo X_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "X");
        public static readonly PropertyInfo Z_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Z");
        public static readonly PropertyInfo Linear_Red_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Linear_Red");
        public static readonly PropertyInfo Linear_Green_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Linear_Green");
        public static readonly PropertyInfo Linear_Blue_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Linear_Blue");
        public static readonly PropertyInfo Measured_Red_Stimulus_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Measured_Red_Stimulus");
        public static readonly PropertyInfo Measured_Green_Stimulus_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Measured_Green_Stimulus");
        public static readonly PropertyInfo Measured_Blue_Stimulus_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "Measured_Blue_Stimulus");
        public static readonly PropertyInfo PC_Color_Prop = typeof(MeasureDataPoint).GetProperties().First(point => point.Name == "PC_Color");
        static Random randomDataGen = new Random();
        /// <summary>
        /// Static initialisers run in textual order, so these two lines run before
        /// _NonColorspacePropertyNames is set to null further down. The list built here for
        /// filtering is discarded by that assignment and rebuilt, with the same contents, the next
        /// time NonColorspacePropertyNames is read.
        /// </summary>
        public static readonly string[] ColorspacePropertyNames = GetPropertyNames();
        /// <summary>
        /// Filtered with the same name list as ColorspacePropertyNames, but over PropertyInfo
        /// objects. Anything public and not listed, including strings, booleans and DateTime
        /// properties such as Label or ReadTimeStamp, stays in both results.
        /// </summary>
        public static readonly PropertyInfo[] ColorspaceProperties = GetProperties();

        #endregion Static Fields

        #region Private Fields

        /// <summary>
        /// Cache behind NonColorspacePropertyNames, filled by the first read of that property.
        /// </summary>
        protected static string[] _NonColorspacePropertyNames = null;

        /// <summary>
        /// The calculation point every getter reads from. Only this class's constructors can assign
        /// it, so on instances made through the protected parameterless constructor it stays null.
        /// </summary>
        internal readonly CalculationPoint data;
        /// <summary>
        /// Decides whether this wrapper holds a reference on data: AddReference in SetupDataPoint
        /// and RemoveReference in Dispose(true) are both guarded by it. Copies made by
        /// CopyCurrentState pass false.
        /// </summary>
        private readonly bool IsMeasureable;
        /// <summary>
        /// Plain public fields: assigning them raises no PropertyChanged.
        /// </summary>
        public bool IsComponentColor;
        public bool IsOnlyComponentColor;

        /// <summary>
        /// Starts empty, so the first Label assignment of a non-empty string raises a notification.
        /// </summary>
        private string _Label = string.Empty;
        /// <summary>
        /// Gates only OnPropertyChanged and OnMeasurementUpdated. The batch methods XYZUpdated,
        /// TargetsUpdated, LabelsUpdated, UnitUpdated and ResetPoint invoke PropertyChanged
        /// directly, so this flag does not silence those notifications; it suppresses only the
        /// MeasurementUpdated they end with.
        /// </summary>
        private bool fireEvents = true;

        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        /// Runs no setup: data and colorSpace stay null, the indices stay zero, and no event
        /// handlers are attached.
        /// </summary>
        protected MeasureDataPoint()
            : base()
        {
        }

        #endregion Protected Constructors

        #region Internal Constructors

        /// <summary>
        /// Encodes the three channel values into one colorspace index through
        /// Colorspace.EncodeRGB_Index before fetching the point. RedIndex, GreenIndex and BlueIndex
        /// are later copied back from data, not taken from these parameters.
        /// </summary>
        internal MeasureDataPoint(IColorspace theColorSpace, int collectionIndex, ushort red, ushort green, ushort blue, bool isMeasureable)
            : base()
        {
            // data must be assigned before SetupDataPoint runs, because setup subscribes to its
            // events and reads its indices.
            data = theColorSpace.GetCalculationPoint(Colorspace.EncodeRGB_Index(red, green, blue));
            colorSpace = theColorSpace;
            IsMeasureable = isMeasureable;
            // The caller's collection position. It is separate from Index, which SetupDataPoint
            // takes from data and which drives equality.
            PatternIndex = collectionIndex;
            SetupDataPoint();
        }

        /// <summary>
        /// Takes the colorspace index directly. CopyCurrentState uses this overload with a history
        /// colorspace.
        /// </summary>
        internal MeasureDataPoint(IColorspace theColorSpace, int collectionIndex, ulong Index, bool isMeasureable)
            : base()
        {
            data = theColorSpace.GetCalculationPoint(Index);
            colorSpace = theColorSpace;
            PatternIndex = collectionIndex;
            IsMeasureable = isMeasureable;
            SetupDataPoint();
        }

        /// <summary>
        /// Must run after data is set. The five subscriptions here are mirrored by the five
        /// removals in Dispose(true), so a new subscription added here also needs its removal
        /// there.
        /// </summary>
        private void SetupDataPoint()
        {
            if (IsMeasureable)
            {
                // Paired with RemoveReference in Dispose(true); both calls depend on
                // IsMeasureable, so the counts stay balanced only if the two checks keep matching.
                data.AddReference();
            }

            // XYZ_Derived_Updated goes to XYZUpdated, TargetsUpdated to TargetsUpdated,
            // StimUnitUpdated to LabelsUpdated, Unit_Y_Updated to UnitUpdated, and PointReset to
            // ResetPoint. While these are attached, data's delegates keep this wrapper reachable.
            data.XYZ_Derived_Updated += data_XYZ_Updated;
            data.TargetsUpdated += data_TargetsUpdated;
            data.StimUnitUpdated += data_StimUnitUpdated;
            data.Unit_Y_Updated += data_Y_UnitUpdated;
            data.PointReset += data_PointReset;

            // Copied once here; no handler in this class refreshes these four values afterwards.
            RedIndex = data.Index_Red;
            GreenIndex = data.Index_Green;
            BlueIndex = data.Index_Blue;
            Index = data.Index;
        }

        #endregion Internal Constructors

        #region Public Properties

        #region Colorimtetry

        /// <summary>
        /// Color.FromArgb with three arguments gives alpha 255. For example, PC bytes 255, 128, 0
        /// give opaque orange. It is listed in NonColorspacePropertyNames and no batch announces
        /// it.
        /// </summary>
        public virtual Color sRGB_Color
        {
            get
            {
                return Color.FromArgb(this.PC_Red, this.PC_Green, this.PC_Blue);
            }
        }

        #endregion Colorimtetry

        #region Measure Device

        /// <summary>
        /// Same value as Index under another name, excluded from ColorspacePropertyNames by the
        /// name list.
        /// </summary>
        public ulong ColorspaceIndex { get { return Index; } }

        /// <summary>
        /// Joins the cached indices with comma and space, for example "255, 128, 0". It is not in
        /// the exclusion list, so it counts as a colorspace property.
        /// </summary>
        public string RGB_Triplet
        {
            get
            {
                return string.Format("{0}, {1}, {2}", RedIndex, GreenIndex, BlueIndex);
            }
        }

        /// <summary>
        /// Raised through OnMeasurementUpdated at the end of XYZUpdated and TargetsUpdated, and
        /// skipped while fireEvents is false.
        /// </summary>
        public event System.EventHandler MeasurementUpdated;

        /// <summary>
        /// The setter notifies only when the text actually changes, and through OnPropertyChanged,
        /// so fireEvents can suppress it. LabelsUpdated, by contrast, raises "Label" without any
        /// change check.
        /// </summary>
        public string Label
        {
            get { return _Label; }
            internal set
            {
                if (_Label != value)
                {
                    _Label = value;
                    OnPropertyChanged("Label");
                }
            }
        }

        /// <summary>
        /// Compared by reference in operator == and used for GetHashCode and the Min/Max Y queries.
        /// Copies from CopyCurrentState get a new HistoryColorspace each time.
        /// </summary>
        internal IColorspace colorSpace
        {
            get;
            private set;
        }

        /// <summary>
        /// Channel indices cached from data in SetupDataPoint; they feed RGB_Triplet.
        /// </summary>
        public ushort RedIndex { get; private set; }

        public ushort GreenIndex { get; private set; }

        public ushort BlueIndex { get; private set; }

        /// <summary>
        /// The setter writes through to data and then calls ResetPoint. That raises "IsSet" even
        /// when the value did not change, and fireEvents does not gate it.
        /// </summary>
        public Boolean IsSet
        {
            get { return data.IsSet; }
            set
            {
                data.IsSet = value;
                ResetPoint();
            }
        }

        /// <summary>
        /// True only when all three raw tristimulus values are at or below 1e-11. For example, X =
        /// 0, Y = 5e-12, Z = 0 gives true, while Y = 2e-11 gives false; negative readings also
        /// pass.
        /// </summary>
        public bool IsMinMeasurement
        {
            get
            {
                return (data.X <= 1e-11) && (data.Y <= 1e-11) && (data.Z <= 1e-11);
            }
        }

        /// <summary>
        /// IsGray, IsWhite and IsBlack are announced by TargetsUpdated.
        /// </summary>
        public bool IsGray { get { return data.IsGray; } }

        public bool IsWhite { get { return data.IsWhite; } }

        /// <summary>
        /// Not named in any notification batch, so bindings to IsPeakWhite are not refreshed by
        /// this class.
        /// </summary>
        public bool IsPeakWhite { get { return data.IsPeakWhite; } }

        public bool IsBlack { get { return data.IsBlack; } }

        /// <summary>
        /// Announced by XYZUpdated; SetSpectrum feeds new spectra into data.
        /// </summary>
        public SpectrumReadData SpectralData { get { return data.SpectralData; } }

        /// <summary>
        /// X, Y and Z are read straight from data on every get with no caching; XYZUpdated
        /// announces all three.
        /// </summary>
        public double X { get { return data.X; } }

        public double Y { get { return data.Y; } }

        public double Z { get { return data.Z; } }

        public double Xn { get { return data.Xn; } }

        public double Yn { get { return data.Yn; } }

        public double Zn { get { return data.Zn; } }

        /// <summary>
        /// A new XnYnZn is built from the three getters on each read; XYZUpdated announces it as
        /// "XnYnZn".
        /// </summary>
        public XnYnZn XnYnZn { get { return new XnYnZn(Xn, Yn, Zn); } }

        public XYZ XYZ { get { return new XYZ(X, Y, Z); } }

        /// <summary>
        /// Built from the same three getters each time. No batch announces "XYZ_xy", and it is
        /// excluded from the colorspace lists.
        /// </summary>
        public XYZ_xy XYZ_xy { get { return new XYZ_xy(X, Y, Z); } }

        /// <summary>
        /// The point's XYZ; a point keeps no infrared or radiance reading, so IR and Rad are NaN.
        /// </summary>
        public XYZ_IR_Rad XYZ_IR_Rad { get { return new XYZ_IR_Rad(X, Y, Z, double.NaN, double.NaN); } }

        /// <summary>
        /// Announced in XYZUpdated, but excluded from the colorspace property lists.
        /// </summary>
        public double Gamut_Yn { get { return data.Gamut_Yn; } }

        public double StimulusPercent
        {
            get
            {
                return data.StimulusPercent;
            }
        }

        /// <summary>
        /// These three expose data's target stimulus values under the StimulusPercent names.
        /// XYZUpdated announces them, not TargetsUpdated.
        /// </summary>
        public double Red_StimulusPercent { get { return data.Target_Stimulus_Red; } }

        public double Green_StimulusPercent { get { return data.Target_Stimulus_Green; } }

        public double Blue_StimulusPercent { get { return data.Target_Stimulus_Blue; } }

        public double Measured_Red_Stimulus { get { return data.Measured_Red_Stimulus; } }

        public double Measured_Green_Stimulus { get { return data.Measured_Green_Stimulus; } }

        public double Measured_Blue_Stimulus { get { return data.Measured_Blue_Stimulus; } }

        /// <summary>
        /// Announced by XYZUpdated only.
        /// </summary>
        public double Linear_Stimulus_Percent { get { return data.Linear_Stimulus_Percent; } }

        /// <summary>
        /// Announced by both XYZUpdated and LabelsUpdated, since a StimUnitUpdated event from data
        /// also refreshes it.
        /// </summary>
        public double UnitStimulusPercent { get { return data.UnitStimulusPercent; } }
        /// <summary>
        /// The Target_ properties from here to Target_GammaPoint are announced together by
        /// TargetsUpdated. A new target property needs a matching name there.
        /// </summary>
        public double Target_X { get { return data.Target_X; } }

        public double Target_Y { get { return data.Target_Y; } }

        public double Target_Z { get { return data.Target_Z; } }

        public double Target_Xn { get { return data.Target_Xn; } }

        public double Target_Yn { get { return data.Target_Yn; } }

        public double Target_Zn { get { return data.Target_Zn; } }

        public double Target_Gamut_Yn { get { return data.Target_Gamut_Yn; } }

        public double Target_Linear_Red { get { return data.Target_Linear_Red; } }

        public double Target_Linear_Green { get { return data.Target_Linear_Green; } }

        public double Target_Linear_Blue { get { return data.Target_Linear_Blue; } }

        public double Gamut_Target_Yn_Max { get { return data.Gamut_Target_Yn_Max; } }

        /// <summary>
        /// Built from the three target getters on each read; no batch announces it, and it is
        /// excluded from the colorspace lists.
        /// </summary>
        public XnYnZn Target_XnYnZn { get { return new XnYnZn(this.Target_Xn, this.Target_Yn, this.Target_Zn); } }

        public double Target_x { get { return data.Target_x; } }

        public double Target_y { get { return data.Target_y; } }

        public double Target_z { get { return data.Target_z; } }

        public double Target_Unit_Y { get { return data.Target_Unit_Y; } }

        public double Target_fL_Y { get { return data.Target_fL_Y; } }

        public double Target_fc_Y { get { return data.Target_fc_Y; } }

        public double Target_Lux_Y { get { return data.Target_Lux_Y; } }

        public double Target_PQ { get { return data.Target_PQ; } }

        public double Target_L { get { return data.Target_L; } }

        public double Target_u { get { return data.Target_u; } }

        public double Target_v { get { return data.Target_v; } }

        public double Target_U { get { return data.Target_U; } }

        public double Target_V { get { return data.Target_V; } }

        public double Target_LUV_H { get { return data.Target_LUV_H; } }

        public double Target_LUV_C { get { return data.Target_LUV_C; } }

        public double Target_a { get { return data.Target_a; } }

        public double Target_b { get { return data.Target_b; } }

        public double Target_Lab_C { get { return data.Target_Lab_C; } }

        public double Target_Lab_H { get { return data.Target_Lab_H; } }

        /// <summary>
        /// Target_I, Target_Ct and Target_Cp each fetch data.Target_ICtCp again and take one
        /// component. None of the three is named in TargetsUpdated.
        /// </summary>
        public double Target_I { get { return data.Target_ICtCp.I; } }

        public double Target_Ct { get { return data.Target_ICtCp.Ct; } }

        public double Target_Cp { get { return data.Target_ICtCp.Cp; } }

        public double Target_JND { get { return data.Target_JND; } }

        public double Target_CCT { get { return data.Target_CCT; } }

        public double Target_GammaAbsolute { get { return data.Target_GammaAbsolute; } }

        public double Target_GammaPoint { get { return data.Target_GammaPoint; } }

        /********************************** Measured Reductions ****************************************/

        public double x { get { return data.x; } }

        /// <summary>
        /// The measured reductions from x down through the dE values are announced by XYZUpdated
        /// under their public names.
        /// </summary>
        public double y { get { return data.y; } }

        /// <summary>
        /// The setter writes to data and raises nothing itself. Any refresh of bindings depends on
        /// data raising one of the subscribed events afterwards.
        /// </summary>
        public double x_Writeable
        {
            get
            {
                return data.x_Writeable;
            }

            set
            {
                data.x_Writeable = value;
            }
        }

        /// <summary>
        /// Same write-through pattern as x_Writeable, with no notification from this setter.
        /// </summary>
        public double y_Writeable
        {
            get
            {
                return data.y_Writeable;
            }

            set
            {
                data.y_Writeable = value;
            }
        }

        /// <summary>
        /// Same write-through pattern; XYZUpdated announces all four writeable values.
        /// </summary>
        public double Y_Writeable
        {
            get
            {
                return data.Y_Writeable;
            }

            set
            {
                data.Y_Writeable = value;
            }
        }

        /// <summary>
        /// Same write-through pattern as the other writeable properties.
        /// </summary>
        public double Y_fL_Writeable
        {
            get
            {
                return data.Y_fL_Writeable;
            }

            set
            {
                data.Y_fL_Writeable = value;
            }
        }

        /// <summary>
        /// Announced both by XYZUpdated and by UnitUpdated, which handles data's Unit_Y_Updated
        /// event.
        /// </summary>
        public double Unit_Y { get { return data.Unit_Y; } }

        public double fL_Y { get { return data.fL_Y; } }

        public double fc_Y { get { return data.fc_Y; } }

        public double Lux_Y { get { return data.Lux_Y; } }

        public double PQ { get { return data.PQ; } }

        public double PQ_Diff { get { return data.PQ_Diff; } }

        public double Y_Absolute { get { return data.Y_Absolute; } }

        public double N { get { return data.N; } }

        public double CCT { get { return data.CCT; } }

        public double u { get { return data.u; } }

        public double v { get { return data.v; } }

        public double U { get { return data.U; } }

        public double V { get { return data.V; } }

        public double LUV_C { get { return data.LUV_C; } }

        public double LUV_H { get { return data.LUV_H; } }

        public double L { get { return data.L; } }

        public double a { get { return data.a; } }

        public double b { get { return data.b; } }

        public double Lab_C { get { return data.Lab_C; } }

        public double Lab_H { get { return data.Lab_H; } }

        /// <summary>
        /// I, Ct and Cp each read data.ICtCp again and take one field of it.
        /// </summary>
        public double I { get { return data.ICtCp.I; } }

        public double Ct { get { return data.ICtCp.Ct; } }

        public double Cp { get { return data.ICtCp.Cp; } }

        public double JND { get { return data.JND; } }

        public double Linear_Red { get { return data.Linear_Red; } }

        public double Linear_Green { get { return data.Linear_Green; } }

        public double Linear_Blue { get { return data.Linear_Blue; } }

        public double Percent_Red { get { return data.Percent_Red; } }

        public double Percent_Green { get { return data.Percent_Green; } }

        public double Percent_Blue { get { return data.Percent_Blue; } }

        public double RedAbsolute { get { return data.RedAbsolute; } }

        public double GreenAbsolute { get { return data.GreenAbsolute; } }

        public double BlueAbsolute { get { return data.BlueAbsolute; } }

        public double Red_PQ { get { return data.Red_PQ; } }

        public double Green_PQ { get { return data.Green_PQ; } }

        public double Blue_PQ { get { return data.Blue_PQ; } }

        public double Red_PQ_Diff { get { return data.Red_PQ_Diff; } }

        public double Green_PQ_Diff { get { return data.Green_PQ_Diff; } }

        public double Blue_PQ_Diff { get { return data.Blue_PQ_Diff; } }

        public double GammaAbsolute { get { return data.GammaAbsolute; } }

        public double Gamut_GammaAbsolute { get { return data.Gamut_GammaAbsolute; } }

        public double GammaPoint { get { return data.GammaPoint; } }

        public double GammaPointRed { get { return data.GammaPointRed; } }

        public double GammaPointGreen { get { return data.GammaPointGreen; } }

        public double GammaPointBlue { get { return data.GammaPointBlue; } }

        public double GammaPointAbsoluteRed { get { return data.GammaPointAbsoluteRed; } }

        public double GammaPointAbsoluteGreen { get { return data.GammaPointAbsoluteGreen; } }

        public double GammaPointAbsoluteBlue { get { return data.GammaPointAbsoluteBlue; } }

        public double dE_ICtCp_240 { get { return data.dE_ICtCp_240; } }

        /// <summary>
        /// Reads data.dE_ICtCp_720 but is announced as "dEITP". Notifications must use the public
        /// property name, not the data member's name.
        /// </summary>
        public double dEITP { get { return data.dE_ICtCp_720; } }

        public double dE2000 { get { return data.dE2000; } }

        public double dE2000_JNDab { get { return data.dE2000_JNDab; } }

        public double dE76_LUV { get { return data.dE76_LUV; } }

        public double dE76_Lab { get { return data.dE76_Lab; } }

        public double dE94 { get { return data.dE94; } }
        /// <summary>
        /// These dE values are announced in XYZUpdated. dE94_L_LuminanceCompensated and its signed
        /// twin are not named there.
        /// </summary>
        public double dE_JND { get { return data.dE_JND; } }
        public double dEMax { get { return data.dEMax; } }
        public double dECalibrationMax { get { return data.dECalibrationMax; } }
        public double dEuv { get { return data.dEuv; } }
        public double dEuvDiff { get { return data.dEuvDiff; } }
        public double dE94_L { get { return data.dE94_L; } }
        public double dE94_C { get { return data.dE94_C; } }
        public double dE94_H { get { return data.dE94_H; } }
        public double dE_uv_TG18 { get { return data.dE_uv_TG18; } }
        public double Signed_dE94_L { get { return data.Signed_dE94_L; } }
        public double Signed_dE94_C { get { return data.Signed_dE94_C; } }
        public double Signed_dE94_H { get { return data.Signed_dE94_H; } }
        public double Signed_dE_JND { get { return data.Signed_dE_JND; } }
        public double dE76_LUV_LuminanceCompensated { get { return data.dE76_LUV_LuminanceCompensated; } }
        public double dE76_Lab_LuminanceCompensated { get { return data.dE76_Lab_LuminanceCompensated; } }
        public double dE94_LuminanceCompensated { get { return data.dE94_LuminanceCompensated; } }
        /// <summary>
        /// Returns the constant 0 instead of reading data. Its value never changes, and neither
        /// this property nor Signed_dE94_L_LuminanceCompensated appears in any notification batch.
        /// </summary>
        public double dE94_L_LuminanceCompensated { get { return 0; } }
        public double dE94_C_LuminanceCompensated { get { return data.dE94_C_LuminanceCompensated; } }
        public double dE94_H_LuminanceCompensated { get { return data.dE94_H_LuminanceCompensated; } }
        public double Signed_dE94_L_LuminanceCompensated { get { return 0; } }
        public double Signed_dE94_C_LuminanceCompensated { get { return data.Signed_dE94_C_LuminanceCompensated; } }
        public double Signed_dE94_H_LuminanceCompensated { get { return data.Signed_dE94_H_LuminanceCompensated; } }

        public double dE2000_LuminanceCompensated { get { return data.dE2000_LuminanceCompensated; } }
        public double dE_ICtCp_240_LuminanceCompensated { get { return data.dE_ICtCp_240_LuminanceCompensated; } }
        /// <summary>
        /// Reads data.dE_ICtCp_720_LuminanceCompensated and is announced as
        /// "dEITP_LuminanceCompensated".
        /// </summary>
        public double dEITP_LuminanceCompensated { get { return data.dE_ICtCp_720_LuminanceCompensated; } }

        // Chromaticity Coordinates
        public PointD MeasuredPoint_xy { get { return new PointD(x, y); } }

        /// <summary>
        /// The four PointD properties are built from the scalar getters on each read. They are
        /// excluded from the colorspace lists and no batch announces them.
        /// </summary>
        public PointD MeasuredPoint_uv { get { return new PointD(u, v); } }

        public PointD TargetPoint_xy { get { return new PointD(Target_x, Target_y); } }

        public PointD TargetPoint_uv { get { return new PointD(Target_u, Target_v); } }

        //Drawing 
        public byte PC_Red { get { return data.PC_Red; } }

        /// <summary>
        /// The PC byte values and PC_Color are announced by TargetsUpdated, not by XYZUpdated.
        /// </summary>
        public byte PC_Green { get { return data.PC_Green; } }

        public byte PC_Blue { get { return data.PC_Blue; } }

        public Color PC_Color { get { return data.PC_Color; } }

        /// <summary>
        /// Compare_Measured and Compare_Target are announced by XYZUpdated only.
        /// </summary>
        public Color Compare_Measured { get { return data.Compare_Measured; } }

        public Color Compare_Target { get { return data.Compare_Target; } }

        /// <summary>
        /// Exactly one of Higher_L_Color and Lower_L_Color shows a highlight colour; the other
        /// falls back to PC_Color. For Signed_dE94_L = 1.5, Higher gives data.Higher_L_Color and
        /// Lower gives PC_Color. For 0, negative values or NaN (NaN &gt; 0 is false), the roles
        /// swap. The C and H pairs follow the same rule.
        /// </summary>
        public Color Higher_L_Color { get { return Signed_dE94_L > 0 ? data.Higher_L_Color : data.PC_Color; } }

        public Color Higher_C_Color { get { return Signed_dE94_C > 0 ? data.Higher_C_Color : data.PC_Color; } }

        public Color Higher_H_Color { get { return Signed_dE94_H > 0 ? data.Higher_H_Color : data.PC_Color; } }

        /// <summary>
        /// The mirror of Higher_L_Color. Both batches announce all six Higher/Lower colours because
        /// they depend on measured and target values.
        /// </summary>
        public Color Lower_L_Color { get { return Signed_dE94_L > 0 ? data.PC_Color : data.Lower_L_Color; } }

        public Color Lower_C_Color { get { return Signed_dE94_C > 0 ? data.PC_Color : data.Lower_C_Color; } }

        public Color Lower_H_Color { get { return Signed_dE94_H > 0 ? data.PC_Color : data.Lower_H_Color; } }

        #endregion Measure Device

        #region Info Interface

        /// <summary>
        /// Set only by the constructors; CopyCurrentState can give the copy a different value.
        /// </summary>
        public int PatternIndex { get; private set; }

        /// <summary>
        /// The time when the point was read
        /// </summary>
        public DateTime ReadTimeStamp { get { return data.ReadTime; } }

        /// <summary>
        /// Formatted with ToLongTimeString, so the text follows the current culture. XYZUpdated
        /// announces "ReadTime" but not ReadTimeStamp.
        /// </summary>
        public String ReadTime { get { return data.ReadTime.ToLongTimeString(); } }

        #endregion Info Interface

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Passes false, so event suppression stays off.
        /// </summary>
        public void SetSpectrum(SpectrumReadData spectrumData)
        {
            SetSpectrum(spectrumData, false);
        }

        /// <summary>
        /// fireEvents is cleared only when suppressEvents is true and is set back to true
        /// afterwards in both cases. There is no try/finally, so an exception from data.SetSpectrum
        /// leaves fireEvents false.
        /// </summary>
        public void SetSpectrum(SpectrumReadData spectrumData, bool supressEvents)
        {
            if (supressEvents)
            {
                fireEvents = false;
            }
            data.SetSpectrum(spectrumData);
            fireEvents = true;
        }

        #region IMeasurePoint
        /// <summary>
        /// Copied from data.Index in SetupDataPoint; together with colorSpace it defines equality
        /// and the hash.
        /// </summary>
        public ulong Index { get; private set; }

        /// <summary>
        /// Dispose(true) sets this event to null, which drops all subscribers at once.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion IMeasurePoint

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Raises only "IsSet", invoking the delegate directly, so fireEvents does not apply. It is
        /// called from PointReset and from the IsSet setter.
        /// </summary>
        internal virtual void ResetPoint()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsSet"));
            }
        }

        /// <summary>
        /// Announces every measured value by string name, then MeasurementUpdated. A property that
        /// is renamed or added must be changed in this list, or its bindings keep showing old
        /// values after new XYZ data arrives.
        /// </summary>
        internal virtual void XYZUpdated()
        {
            if (this.PropertyChanged != null)
            {
                // "IsSet" is announced first, before the values that depend on it.
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsSet"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("SpectralData"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("X"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Z"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Xn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Yn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Zn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("XYZ"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("XnYnZn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Gamut_Yn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("StimulusPercent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Red_StimulusPercent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Green_StimulusPercent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Blue_StimulusPercent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("UnitStimulusPercent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Measured_Red_Stimulus"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Measured_Green_Stimulus"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Measured_Blue_Stimulus"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Linear_Stimulus_Percent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("x"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("x_Writeable"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("y_Writeable"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Y_Writeable"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Y_fL_Writeable"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Unit_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("fL_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("fc_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lux_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("PQ"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("PQ_Diff"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Y_Absolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("N"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("CCT"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("u"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("v"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("U"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("V"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("LUV_C"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("LUV_H"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("L"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("a"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("b"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lab_C"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lab_H"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("I"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Ct"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Cp"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("JND"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Linear_Red"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Linear_Green"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Linear_Blue"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Percent_Red"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Percent_Green"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Percent_Blue"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("RedAbsolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GreenAbsolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("BlueAbsolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Red_PQ"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Green_PQ"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Blue_PQ"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Red_PQ_Diff"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Green_PQ_Diff"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Blue_PQ_Diff"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaAbsolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Gamut_GammaAbsolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPoint"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPointRed"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPointGreen"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPointBlue"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPointAbsoluteRed"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPointAbsoluteGreen"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("GammaPointAbsoluteBlue"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE76_LUV"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE76_Lab"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94_L"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94_H"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94_C"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Signed_dE94_L"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Signed_dE94_C"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Signed_dE94_H"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE_ICtCp_240"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dEITP"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE2000"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE2000_JNDab"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE_JND"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Signed_dE_JND"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dEMax"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dECalibrationMax"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dEuv"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dEuvDiff"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE_uv_TG18"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE76_LUV_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE76_Lab_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94_H_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE94_C_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Signed_dE94_C_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Signed_dE94_H_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE2000_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dE_ICtCp_240_LuminanceCompensated"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("dEITP_LuminanceCompensated"));

                // The comparison colours depend on measured values, so they are announced here as
                // well as being read from data.
                this.PropertyChanged(this, new PropertyChangedEventArgs("Compare_Measured"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Compare_Target"));

                // Announced again in TargetsUpdated, since the Signed_dE94 values they test depend
                // on both the measurement and the target.
                this.PropertyChanged(this, new PropertyChangedEventArgs("Higher_L_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Higher_C_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Higher_H_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lower_L_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lower_C_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lower_H_Color"));

                // The read time changes with each measurement, so it is announced last in the
                // batch.
                this.PropertyChanged(this, new PropertyChangedEventArgs("ReadTime"));
            }
            // Outside the null check, so MeasurementUpdated still fires when nothing listens to
            // PropertyChanged; fireEvents can suppress it.
            OnMeasurementUpdated();
        }

        /// <summary>
        /// Announces target values, the gray/white/black flags, the PC colour bytes and the
        /// Higher/Lower colours, then raises MeasurementUpdated. Like XYZUpdated, it bypasses
        /// fireEvents for PropertyChanged.
        /// </summary>
        internal virtual void TargetsUpdated()
        {
            if (this.PropertyChanged != null)
            {

                // IsPeakWhite is not among these flags.
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsGray"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsWhite"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsBlack"));

                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_X"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Z"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Xn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Yn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Zn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Gamut_Yn"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Linear_Red"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Linear_Green"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Linear_Blue"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_x"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_z"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Unit_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_fL_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_fc_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Lux_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_PQ"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_L"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_u"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_v"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_U"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_V"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_LUV_H"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_LUV_C"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_a"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_b"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Lab_C"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Lab_H"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_JND"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_CCT"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_GammaAbsolute"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_GammaPoint"));

                // The PC colour values change with targets, so they are announced here and not in
                // XYZUpdated.
                this.PropertyChanged(this, new PropertyChangedEventArgs("PC_Red"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("PC_Green"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("PC_Blue"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("PC_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Higher_L_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Higher_C_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Higher_H_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lower_L_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lower_C_Color"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Lower_H_Color"));
            }
            OnMeasurementUpdated();

        }

        /// <summary>
        /// Handles data's StimUnitUpdated event. It re-announces UnitStimulusPercent and Label
        /// without comparing old and new values, and raises no MeasurementUpdated.
        /// </summary>
        internal void LabelsUpdated()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("UnitStimulusPercent"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Label"));
            }
        }

        /// <summary>
        /// Handles data's Unit_Y_Updated event. Only Unit_Y and Target_Unit_Y are announced; fL_Y,
        /// fc_Y and Lux_Y are refreshed only by XYZUpdated.
        /// </summary>
        internal void UnitUpdated()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Unit_Y"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Target_Unit_Y"));
            }
        }

        #region IMeasurePoint

        /// <summary>
        /// Keeps the current PatternIndex for the copy.
        /// </summary>
        public MeasureDataPoint CopyCurrentState()
        {
            return CopyCurrentState(this.PatternIndex);
        }

        public MeasureDataPoint CopyCurrentState(int NewPatternIndex)
        {
            // Wraps the live colorspace and point in a new HistoryColorspace and looks the copy up
            // by the same Index, with isMeasureable false. The copy therefore takes no reference
            // on data, and its colorSpace is a different object, so it never compares equal to the
            // original or to another copy.
            return new MeasureDataPoint((IColorspace)new HistoryColorspace(colorSpace, data), NewPatternIndex, this.Index, false);
        }

        #endregion IMeasurePoint
        #endregion Internal Methods

        #region Protected Methods

        /// <summary>
        /// Used by the Label setter. The null-conditional call reads the delegate once, so a
        /// handler removed mid-call does not cause a null dereference here.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            if (fireEvents)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Creates a new EventArgs for each raise; the sender is this wrapper, not data.
        /// </summary>
        protected void OnMeasurementUpdated()
        {
            if (fireEvents)
            {
                this.MeasurementUpdated?.Invoke(this, new EventArgs());
            }
        }

        #endregion Protected Methods

        /// <summary>
        /// Two wrappers are equal when they share the same colorspace object and the same Index,
        /// whatever their PatternIndex or Label. For example, two wrappers at Index 42 from one
        /// colorspace are equal, while the same Index from a HistoryColorspace copy is not.
        /// </summary>
        public static bool operator ==(MeasureDataPoint lhObj, MeasureDataPoint rhObj)
        {
            // The casts to object avoid calling this operator recursively. object.Equals then
            // gives true when both are null and false when only one is.
            if (((object)lhObj == null) || ((object)rhObj == null))
            {
                return object.Equals(lhObj, rhObj);
            }

            // We also test that we are on the same colorspace in the event of being compared to a measure point from a different source
            if (lhObj.colorSpace != rhObj.colorSpace)
            {
                return false;
            }

            return lhObj.Index == rhObj.Index;
        }

        /// <summary>
        /// Defined through == so the two operators cannot disagree.
        /// </summary>
        public static bool operator !=(MeasureDataPoint lhObj, MeasureDataPoint rhObj)
        {
            return !(lhObj == rhObj);
        }

        /// <summary>
        /// Non-MeasureDataPoint objects, including null, return false; anything else goes through
        /// operator ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is MeasureDataPoint && this == (MeasureDataPoint)obj;
        }

        /// <summary>
        /// XORs the colorspace's hash with the Index hash. Equal wrappers share both the colorspace
        /// reference and the Index, so they hash alike. It throws NullReferenceException when
        /// colorSpace is null, as after the protected constructor.
        /// </summary>
        public override int GetHashCode()
        {
            return colorSpace.GetHashCode() ^ Index.GetHashCode();
        }

        /// <summary>
        /// Lazily builds the exclusion list and returns the same cached array on every later read
        /// until the static initialiser resets it. Its own name is included because
        /// Type.GetProperties() also returns public static properties. Entries such as
        /// HasReference, which match no property of this class, are simply not found by the
        /// filters.
        /// </summary>
        public static string[] NonColorspacePropertyNames
        {
            get
            {
                if (_NonColorspacePropertyNames == null)
                {
                    _NonColorspacePropertyNames = new string[] {
                        "NonColorspacePropertyNames",
                        "Index",
                        "PatternIndex",
                        "ColorspaceIndex",
                        "IsMinMeasurement",
                        "Gamut_Yn",
                        "XnYnZn",
                        "XYZ",
                        "XYZ_xy",
                        "IsPeakWhite",
                        "Target_XnYnZn",
                        "sRGB_Color",
                        "SpectralData",
                        "PC_Color",
                        "Higher_L_Color",
                        "Lower_L_Color",
                        "Higher_C_Color",
                        "Lower_C_Color",
                        "Higher_H_Color",
                        "Lower_H_Color",
                        "IsGray",
                        "IsWhite",
                        "IsBlack",
                        "LuminanceCompensated_U",
                        "LuminanceCompensated_V",
                        "LuminanceCompensated_LUV_C",
                        "LuminanceCompensated_LUV_H",
                        "LuminanceCompensated_a",
                        "LuminanceCompensated_b",
                        "LuminanceCompensated_Lab_C",
                        "LuminanceCompensated_Lab_H",
                        "HasReference",
                        "Compare_Measured",
                        "Compare_Target",
                        "MeasuredPoint_xy",
                        "MeasuredPoint_uv",
                        "TargetPoint_xy",
                        "TargetPoint_uv",
                        "PC_Red",
                        "PC_Green",
                        "PC_Blue"
                    };
                }

                // Callers get the shared array itself, not a copy.
                return _NonColorspacePropertyNames;
            }
        }

        /// <summary>
        /// Lists the names of all public properties that are not listed in NonColorspacePropertyNames.
        /// </summary>
        /// <returns></returns>
        static string[] GetPropertyNames()
        {
            // make a list of all property names
            List<string> names = typeof(MeasureDataPoint).GetProperties().Select(prop => prop.Name).ToList();

            // filter out the ones specifically marked as not belonging
            foreach (var nonColorspaceProp in NonColorspacePropertyNames)
            {
                // Property names are matched exactly and case-sensitively. For example, "Index" is
                // removed while "L" and "RGB_Triplet" remain.
                if (names.Contains(nonColorspaceProp))
                {
                    names.Remove(nonColorspaceProp);
                }
            }

            // whats left is the the colorspace properties, make an array out of it
            return names.ToArray();
        }

        /// <summary>
        /// Mirrors GetPropertyNames on PropertyInfo objects, starting again from a fresh
        /// GetProperties() call.
        /// </summary>
        static PropertyInfo[] GetProperties()
        {
            // make a list of all properties
            List<PropertyInfo> properties = typeof(MeasureDataPoint).GetProperties().ToList();

            // filter out the ones specifically marked as not belonging
            foreach (var tempName in NonColorspacePropertyNames)
            {
                // FirstOrDefault yields null when a listed name has no property, so the check
                // below skips such entries.
                var tempProp = properties.FirstOrDefault(b => b.Name == tempName);

                if (tempProp != default(PropertyInfo))
                {
                    properties.Remove(tempProp);
                }
            }
            // whats left is the the colorspace properties, make an array out of it
            return properties.ToArray();
        }

        /// <summary>
        /// The returned delegate captures this wrapper and evaluates the selector on each call. For
        /// example, GetFuncOfMe(p =&gt; p.dE2000) reads the current dE2000 every time it runs, not
        /// a snapshot, and it keeps this instance alive while the delegate is held.
        /// </summary>
        public Func<double> GetFuncOfMe(Func<MeasureDataPoint, double> refrenceFunc)
        {
            return () => refrenceFunc(this);
        }

        #region IDisposable

        /// <summary>
        /// Runs the full cleanup, then removes the finalizer from the queue because nothing is left
        /// for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless: subscriptions are removed and
        /// RemoveReference runs at most once. On the finalizer path (disposing false) only the flag
        /// is set, so a reference taken by AddReference is released only through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // don't keep disposing if we've already done it
            if (!this.disposed)
            {
                // While subscribed, data's delegates reference this wrapper, so the finalizer can
                // run only after data itself is unreachable. Releasing the subscriptions therefore
                // needs an explicit Dispose().
                if (disposing)
                {
                    // dispose of the things we allocated
                    data.XYZ_Derived_Updated -= data_XYZ_Updated;
                    // These four removals, with the one above, mirror the five subscriptions in
                    // SetupDataPoint one for one.
                    data.TargetsUpdated -= data_TargetsUpdated;
                    data.StimUnitUpdated -= data_StimUnitUpdated;
                    data.Unit_Y_Updated -= data_Y_UnitUpdated;
                    data.PointReset -= data_PointReset;

                    // We will just null out the event, it can cause strange issues to unbind from lambdas and explicitly bound event handlers 
                    // can cause issues with garbage collection being unable to clean up reference-less objects.
                    this.PropertyChanged = null;

                    // Matches the guarded AddReference in SetupDataPoint, so wrappers created
                    // non-measurable, such as copies, never decrement the count.
                    if (IsMeasureable)
                    {
                        data.RemoveReference();
                    }
                }

                // Set on both paths, so a later Dispose() after the finalizer path, or a second
                // Dispose(), does nothing.
                disposed = true;
            }
        }

        /// <summary>
        /// Passes false, so only the disposed flag is set; managed cleanup is not attempted here.
        /// </summary>
        ~MeasureDataPoint()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Protected so derived overrides of Dispose(bool) can check it too.
        /// </summary>
        protected bool disposed;

        #endregion IDisposable

        /// <summary>
        /// This handler and the four below ignore sender and arguments and forward straight to the
        /// matching notification method.
        /// </summary>
        private void data_Y_UnitUpdated(object sender, EventArgs e)
        {
            UnitUpdated();
        }
        private void data_StimUnitUpdated(object sender, EventArgs e)
        {
            LabelsUpdated();
        }

        /// <summary>
        /// Forwards to the virtual TargetsUpdated, so a derived override also runs for events from
        /// data.
        /// </summary>
        private void data_TargetsUpdated(object sender, EventArgs e)
        {
            TargetsUpdated();
        }

        /// <summary>
        /// Forwards to the virtual XYZUpdated, which announces measured values and then
        /// MeasurementUpdated.
        /// </summary>
        private void data_XYZ_Updated(object sender, EventArgs e)
        {
            XYZUpdated();
        }

        /// <summary>
        /// Forwards to ResetPoint, which announces only "IsSet".
        /// </summary>
        private void data_PointReset(object sender, EventArgs e)
        {
            ResetPoint();
        }

        /// <summary>
        /// Reports the colorspace-wide luminance range, not values of this point, so every wrapper
        /// on one colorspace gets the same pair.
        /// </summary>
        public void GetMinMaxY(out double minY, out double maxY)
        {
            minY = this.colorSpace.MinY;
            maxY = this.colorSpace.MaxY;
        }

        /// <summary>
        /// Reads MaxY from the colorspace each call, so it follows changes there.
        /// </summary>
        public double GetMaxY()
        {
            return this.colorSpace.MaxY;
        }

        /// <summary>
        /// Reads MinY from the colorspace each call, like GetMaxY.
        /// </summary>
        public double GetMinY()
        {
            return this.colorSpace.MinY;
        }

        /// <summary>
        /// Reads data's raw tristimulus values, which have no property on this class and so appear
        /// in neither colorspace list.
        /// </summary>
        internal void GetRawData(out double RawX, out double RawY, out double RawZ)
        {
            RawX = this.data.RawX;
            RawY = this.data.RawY;
            RawZ = this.data.RawZ;
        }
    }
}
