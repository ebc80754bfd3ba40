/*
 * Adds luminance-derived quantities to a measurement point: DICOM GSDF contrast per step, its
 * target and ±10%/±20% bands, the percent deviation, and JND steps per driving level. Points form
 * a chain through PreviousPoint and NextPoint, and every derived value compares this point with
 * its PreviousPoint. Each value is computed on first read and cached, with NaN meaning "not yet
 * computed". The cache is cleared when this point's XYZ or targets change, or when the previous
 * point reports a change of Y or Target_Y. Static reflection lists name the properties that count
 * as colorspace columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// Luminance measurement data points are measurement data points containing
    /// a Y measurement.  These points also know their previous luminance measurements
    /// so that GSDF values can be calculated as well as JND steps.
    /// </summary>
    public class LuminanceMeasurementDataPoint : MeasureDataPoint
    {
        #region Creating the Colorspace property names
        /// <summary>
        /// Static initializers run in textual order, so this array is built before
        /// ColorspaceProperties. Both arrays use the same sorted order.
        /// </summary>
        public static readonly string[] ColorspacePropertyNames = GetPropertyNames();
        /// <summary>
        /// Returns the names from GetSortedPropList in the same order, minus every name in
        /// NonColorspacePropertyNames.
        /// </summary>
        private static string[] GetPropertyNames()
        {
            List<string> props = GetSortedPropList().Select(prop => prop.Name).ToList();
            foreach (string nonColorspacePropName in NonColorspacePropertyNames)
            {
                if (props.Contains(nonColorspacePropName))
                    props.Remove(nonColorspacePropName);
            }

            string.Join(",", props.ToArray());

            return props.ToArray();
        }

        public static readonly PropertyInfo[] ColorspaceProperties = GetProperties();

        /// <summary>
        /// Returns the same filtered, sorted list as GetPropertyNames, but as PropertyInfo objects,
        /// so index i in both arrays refers to the same property.
        /// </summary>
        private static PropertyInfo[] GetProperties()
        {
            List<PropertyInfo> props = GetSortedPropList();
            foreach (string tempName in NonColorspacePropertyNames)
            {
                PropertyInfo prop = props.FirstOrDefault(b => b.Name == tempName);

                if (prop != null)
                    props.Remove(prop);
            }
            return props.ToArray();
        }

        /// <summary>
        /// Keeps properties named in the base class's ColorspacePropertyNames in their reflected
        /// order and moves all others to the end. For example, [A, X, B] with only X unlisted
        /// becomes [A, B, X]. Removing and re-adding works on a copy, so the loop over the original
        /// list is not disturbed.
        /// </summary>
        private static List<PropertyInfo> GetSortedPropList()
        {
            List<PropertyInfo> props =
                typeof(LuminanceMeasurementDataPoint).GetProperties().ToList();

            List<PropertyInfo> sortedProps = new List<PropertyInfo>(props);

            foreach (PropertyInfo prop in props)
            {
                if (!MeasureDataPoint.ColorspacePropertyNames.Any(propName => propName == prop.Name))
                {
                    sortedProps.Remove(prop);
                    sortedProps.Add(prop);
                }
            }

            return sortedProps;
        }

        /// <summary>
        /// Hides the base property so this class can add its derived-value names and the chain
        /// links to the excluded set.
        /// </summary>
        public static new string[] NonColorspacePropertyNames
        {
            get
            {
                // The list is built only while the cache field inherited from the base class is
                // still null. After that, the stored array is returned without rebuilding.
                if (_NonColorspacePropertyNames == null)
                {
                    List<string> list = new List<string>()
                {
                     "Delta_GSDF",
                     "Target_GSDF",
                     "GSDF_Diff_Percentage",
                     "AVG_JNDperDDL",
                     "Target_AVG_JNDperDDL",
                     "Target_GSDF_p10",
                     "Target_GSDF_n10",
                     "Target_GSDF_p20",
                     "Target_GSDF_n20",
                     "PreviousPoint",
                     "NextPoint",
                     "Target_AVG_JNDperDDL_p2",
                     "Target_AVG_JNDperDDL_n2",

                };
                    // The base class's names are appended after the derived names, and the
                    // combined array is stored in the base class's static field.
                    list.AddRange(MeasureDataPoint.NonColorspacePropertyNames);
                    MeasureDataPoint._NonColorspacePropertyNames = list.ToArray();
                }
                return MeasureDataPoint._NonColorspacePropertyNames;
            }
        }

        #endregion Creating the Colorspace property names

        // Cache variables
        private double _Delta_GSDF = double.NaN;
        /// <summary>
        /// Every cached derived value starts as NaN, which its getter reads as "compute on next
        /// access".
        /// </summary>
        private double _Target_GSDF = double.NaN;
        private double _Target_GSDF_p10 = double.NaN;
        private double _Target_GSDF_n10 = double.NaN;
        private double _Target_GSDF_p20 = double.NaN;
        private double _Target_GSDF_n20 = double.NaN;
        private double _GSDF_Diff_Percentage = double.NaN;
        private double _AVG_JNDperDDL = double.NaN;
        private double _Target_AVG_JNDperDDL = double.NaN;
        /// <summary>
        /// Every derived value is computed against this link. NextPoint is only stored and never
        /// read in the calculations.
        /// </summary>
        private LuminanceMeasurementDataPoint _PreviousPoint;
        private LuminanceMeasurementDataPoint _NextPoint;
        /// <summary>
        /// Passes everything to the base class; isMeasureable separates measured points from
        /// computed ones.
        /// </summary>
        internal LuminanceMeasurementDataPoint(IColorspace theColorSpace, int collectionIndex, ushort red, ushort green, ushort blue, bool isMeasureable) : base(theColorSpace, collectionIndex, red, green, blue, isMeasureable)
        {
            // nothing
        }

        /// <summary>
        /// A point of the luminance target curve: it is computed, never measured.
        /// </summary>
        internal LuminanceMeasurementDataPoint(IColorspace theColorSpace, int collectionIndex, ushort red, ushort green, ushort blue) : this(theColorSpace, collectionIndex, red, green, blue, false)
        {
        }

        internal LuminanceMeasurementDataPoint(IColorspace theColorSpace, int collectionIndex, ulong Index, bool isMeasureable) : base(theColorSpace, collectionIndex, Index, isMeasureable)
        {
            // nothing
        }

        /// <summary>
        /// Gets or sets the Previous Measure Data point with the same hue.
        /// </summary>
        public LuminanceMeasurementDataPoint PreviousPoint
        {
            get { return _PreviousPoint; }
            // Moves the PropertyChanged subscription from the old previous point to the new one,
            // so changes upstream invalidate this point's cache. The cache is reset only when a
            // non-null point is attached.
            set
            {
                if (value != _PreviousPoint)
                {
                    if (_PreviousPoint != null)
                        _PreviousPoint.PropertyChanged -= _PreviousPoint_PropertyChanged;

                    _PreviousPoint = value;
                    if (_PreviousPoint != null)
                    {
                        _PreviousPoint.PropertyChanged += _PreviousPoint_PropertyChanged;
                        ResetGSDF();
                    }
                    OnPropertyChanged("PreviousPoint");
                }
            }
        }

        /// <summary>
        /// Only Y and Target_Y are watched. Changes to other properties of the previous point do
        /// not clear this point's cached values.
        /// </summary>
        private void _PreviousPoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Y":
                case "Target_Y":
                    ResetGSDF();
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the next measure data point.
        /// </summary>
        public LuminanceMeasurementDataPoint NextPoint
        {
            get { return _NextPoint; }
            // Unlike PreviousPoint, this setter subscribes to nothing, so changes on the next
            // point never touch this point's cache.
            set
            {
                if (value != _NextPoint)
                {
                    _NextPoint = value;
                    OnPropertyChanged("NextPoint");
                }
            }
        }

        /// <summary>
        /// Sets every cache back to NaN and raises PropertyChanged for each derived property. The
        /// ±2 JND bands have no cache of their own but are notified because they follow
        /// Target_AVG_JNDperDDL.
        /// </summary>
        private void ResetGSDF()
        {
            _Delta_GSDF = double.NaN;
            _Target_GSDF = double.NaN;
            _Target_GSDF_p10 = double.NaN;
            _Target_GSDF_n10 = double.NaN;
            _Target_GSDF_p20 = double.NaN;
            _Target_GSDF_n20 = double.NaN;
            _Target_AVG_JNDperDDL = double.NaN;
            _AVG_JNDperDDL = double.NaN;
            _GSDF_Diff_Percentage = double.NaN;

            OnPropertyChanged("Delta_GSDF");
            OnPropertyChanged("Target_GSDF");
            OnPropertyChanged("Target_GSDF_p10");
            OnPropertyChanged("Target_GSDF_n10");
            OnPropertyChanged("Target_GSDF_p20");
            OnPropertyChanged("Target_GSDF_n20");
            OnPropertyChanged("GSDF_Diff_Percentage");
            OnPropertyChanged("AVG_JNDperDDL");
            OnPropertyChanged("Target_AVG_JNDperDDL");
            OnPropertyChanged("Target_AVG_JNDperDDL_p2");
            OnPropertyChanged("Target_AVG_JNDperDDL_n2");
        }

        /// <summary>
        /// Gets the delta GSDF.
        /// </summary>
        /// <value>
        /// The delta GSDF.
        /// </value>
        public double Delta_GSDF
        {
            // Returns 0 when this point has no measurement. A NaN result (no previous point, or
            // the previous point not set) stays uncached and is recomputed on each read, but is
            // reported as 0.
            get
            {
                if (!data.IsSet)
                    return 0;

                if (double.IsNaN(_Delta_GSDF))
                    _Delta_GSDF = CalculateDeltaGSDF();

                return double.IsNaN(_Delta_GSDF) ? 0 : _Delta_GSDF;
            }
        }

        /// <summary>
        /// Gets the target GSDF.
        /// </summary>
        /// <value>
        /// The target GSDF.
        /// </value>
        public double Target_GSDF
        {
            get
            {
                // Uses target values only, so it can be computed without a measurement on this
                // point.
                if (double.IsNaN(_Target_GSDF))
                    _Target_GSDF = CalculateGSDF();

                return double.IsNaN(_Target_GSDF) ? 0 : _Target_GSDF;
            }
        }

        public double Target_GSDF_p10
        {
            get
            {
                // The +10% band above the target: a target of 0.1 gives 0.11. A zero target is not
                // cached and returns 0. The n10, p20 and n20 bands follow the same pattern with
                // factors 0.9, 1.2 and 0.8.
                if (double.IsNaN(_Target_GSDF_p10))
                {
                    if(Target_GSDF!=0.0)
                        _Target_GSDF_p10 = Target_GSDF * 1.1;
                    else
                        return 0;
                }

                return _Target_GSDF_p10;
            }
        }

        public double Target_GSDF_n10
        {
            get
            {
                if (double.IsNaN(_Target_GSDF_n10))
                {
                    if (Target_GSDF != 0.0)
                        _Target_GSDF_n10 = Target_GSDF * 0.9;
                    else
                        return 0;
                }

                return _Target_GSDF_n10;
            }
        }

        public double Target_GSDF_p20
        {
            get
            {
                if (double.IsNaN(_Target_GSDF_p20))
                {
                    if (Target_GSDF != 0.0)
                        _Target_GSDF_p20 = Target_GSDF * 1.2;
                    else
                        return 0;
                }

                return _Target_GSDF_p20;
            }
        }

        public double Target_GSDF_n20
        {
            get
            {
                if (double.IsNaN(_Target_GSDF_n20))
                {
                    if (Target_GSDF != 0.0)
                        _Target_GSDF_n20 = Target_GSDF * 0.8;
                    else
                        return 0;  
                }

                return _Target_GSDF_n20;
            }
        }

        /// <summary>
        /// Gets the GSDF percentage difference.
        /// </summary>
        /// <value>
        /// The GSDF percentage difference.
        /// </value>
        public double GSDF_Diff_Percentage
        {
            get
            {
                if (!IsSet)
                    return 0;

                // Computed only when the target is nonzero. For Delta 0.1 and Target 0.08, the
                // ratio 1.25 minus 1 gives 0.25, reported as 25.
                if (double.IsNaN(_GSDF_Diff_Percentage) && Target_GSDF != 0)
                {
                    double val = Delta_GSDF / Target_GSDF;
                    val--;

                    _GSDF_Diff_Percentage = Math.Abs(val * 100);
                }
                return double.IsNaN(_GSDF_Diff_Percentage) ? 0 : _GSDF_Diff_Percentage;
            }
        }

        /// <summary>
        /// Gets the average JND per digital driving level.
        /// </summary>
        /// <value>
        /// The average JND per digital driving level.
        /// </value>
       
        public double AVG_JNDperDDL
        {
            get
            {
                if (!IsSet)
                    return 0;

                // JND steps between the previous point and this one, divided by the number of
                // pattern-index steps between them. For example, JND 120 against 100 over
                // PatternIndex 20 against 15 gives 4.
                if (double.IsNaN(_AVG_JNDperDDL))
                    _AVG_JNDperDDL = Get_Avg_JNDperDDL();

                return double.IsNaN(_AVG_JNDperDDL) ? 0 : _AVG_JNDperDDL;
            }
        }

        /// <summary>
        /// Gets the target average JND per digital driving level.
        /// </summary>
        /// <value>
        /// The target average JND per digital driving level.
        /// </value>
        public double Target_AVG_JNDperDDL
        {
            get
            {
                if (!IsSet)
                    return 0;

                if (double.IsNaN(_Target_AVG_JNDperDDL))
                    _Target_AVG_JNDperDDL = Get_Target_Avg_JNDperDDL();

                return double.IsNaN(_Target_AVG_JNDperDDL) ? 0 : _Target_AVG_JNDperDDL;
            }
        }

        /// <summary>
        /// Bands of ±2 JND around the target slope. They are computed on every read and not cached.
        /// </summary>
        public double Target_AVG_JNDperDDL_p2
        {
            get { return Target_AVG_JNDperDDL + 2.0; }
        }

        public double Target_AVG_JNDperDDL_n2
        {
            get { return Target_AVG_JNDperDDL - 2.0; }
        }

        private double Get_Avg_JNDperDDL()
        {
            // The first point of a chain has no predecessor and gets 0. An unset predecessor gives
            // NaN, which the property reports as 0 and recomputes on the next read.
            if (PreviousPoint != null)
            {
                if (!PreviousPoint.IsSet)
                    return double.NaN;
                else
                    return (this.JND - PreviousPoint.JND) / (PatternIndex - PreviousPoint.PatternIndex);
            }

            return 0;
        }

        private double Get_Target_Avg_JNDperDDL()
        {
            if (PreviousPoint != null)
            {
                if (!PreviousPoint.IsSet)
                    return double.NaN;
                else
                    return (Target_JND - PreviousPoint.Target_JND) / (PatternIndex - PreviousPoint.PatternIndex);
            }

            return 0;
        }

        /// <summary>
        /// Runs the base update first, then drops every cached value of this point. A following
        /// point reacts only through its own handler for Y and Target_Y.
        /// </summary>
        internal override void XYZUpdated()
        {
            base.XYZUpdated();
            ResetGSDF();
        }

        internal override void TargetsUpdated()
        {
            base.TargetsUpdated();
            ResetGSDF();
        }

        /// <summary>
        /// The JND difference cancels out: the formula reduces to (Y - Yp) / (Y + Yp). For example,
        /// Y 110 and Yp 90 give 40 / 2000 × 5 = 0.1. If both target JNDs are equal, the division
        /// gives an infinity or NaN, which times 0 is NaN and is reported as 0.
        /// </summary>
        private double CalculateDeltaGSDF()
        {
            double retVal = double.NaN;

            if (PreviousPoint != null && PreviousPoint.IsSet && data.IsSet)
            {
                double top = 2 * (Y - PreviousPoint.Y);
                double bot = ((Y + PreviousPoint.Y) * (Target_JND - PreviousPoint.Target_JND));
                double temp = 0.5 * (Target_JND - PreviousPoint.Target_JND);

                retVal = top / bot * temp;
            }

            return retVal;
        }

        /// <summary>
        /// The same formula as CalculateDeltaGSDF, using Target_Y on both points. It does not check
        /// whether either point is set.
        /// </summary>
        private double CalculateGSDF()
        {
            double retVal = double.NaN;
            if (PreviousPoint != null)
            {
                double top = 2 * (Target_Y - PreviousPoint.Target_Y);
                double bot = ((Target_Y + PreviousPoint.Target_Y) * (Target_JND - PreviousPoint.Target_JND));
                double temp = 0.5 * (Target_JND - PreviousPoint.Target_JND);

                retVal = top / bot * temp;
            }

            return retVal;
        }

        /// <summary>
        /// Disposes the base first. When called from Dispose rather than the finalizer, it also
        /// detaches the handler from the previous point so that point no longer references this
        /// one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // call base
                base.Dispose(disposing);

                if (disposing)
                {
                    if (_PreviousPoint != null)
                    {
                        _PreviousPoint.PropertyChanged -= _PreviousPoint_PropertyChanged;
                        _PreviousPoint = null;
                    }
                }
            }
        }
        /// <summary>
        /// The finalizer passes false, so the handler on the previous point is left untouched.
        /// </summary>
        ~LuminanceMeasurementDataPoint()
        {
            Dispose(false);
        }
    }
}
