/*
 * Describes one chart series as bindings: a dotted data path resolved from a source object, an
 * independent path name, and a compiled delegate that pulls the dependent value from each point.
 * Each of the four point types (MeasureDataPoint, WaveLengthData, SpectrumXYZ and
 * LuminanceMeasurementDataPoint) has a constructor pair. That pair runs the shared BasicSetup and
 * then compiles its expression into the matching delegate field, so the other three fields stay
 * null. GetCurrentBoundObject walks the data path by reflection to reach the bound collection.
 * GetMinMax_ then applies the stored delegates to that collection to find the dependent value
 * range. Equality and hashing rest on the source, the native series and the three paths.
 */
namespace CalMAN_Workflow
{
    #region Using_Directives
    using System.Linq;
    using System.Linq.Expressions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;

    using CalBinding;
    using Valmenex.LorneBex;

    using Cal.CalIO;

    #endregion

    public class SeriesBindingInfo
    {
        #region private_objs
        /// <summary>
        /// Only one of these four delegates is set per instance, chosen by which constructor ran;
        /// GetMinMax_ picks among them by the runtime type of the bound data.
        /// </summary>
        private Func<MeasureDataPoint, double> EvaluateDataPointFuncMeasure;
        private Func<WaveLengthData, double> EvaluateDataFuncWaveLength;
        private Func<SpectrumXYZ, double> EvaluateDataFuncSpectrumXYZ;
        private Func<LuminanceMeasurementDataPoint, double> EvalutateLuminanceDataPointFunc;
        /// <summary>
        /// The object the data path starts from; == compares it by reference and GetHashCode needs
        /// it to be non-null.
        /// </summary>
        private object _Source;
        #endregion

        #region public_properties
        public Binding DataBinding { get; private set; }
        public Binding DependentPathBinding { get; private set; }
        public Binding IndependentPathBinding { get; private set; }
        public string DependentPath { get; private set; }
        public string IndependentPath { get; private set; }
        public string DataPath { get; private set; }
        /// <summary>
        /// Set from StaticChartInfo.ChartDataTrasitionTimeMS in BasicSetup; callers may overwrite
        /// it after construction.
        /// </summary>
        public TimeSpan TransitionDuration { get; set; }
        public ISeriesColorBindInfo SeriesColorInfo { get; private set; }
        public ChartStyle SeriesDisplayType { get; set; }
        public IEnumerable<MeasureDataPoint> FilteredPoints { get; set; }
        /// <summary>
        /// Not assigned in this class; == checks it first and by reference, so two otherwise
        /// matching bindings attached to different native series are unequal.
        /// </summary>
        public Object NativeChartSeries { get; set; }
        #endregion

        #region constructors
        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<MeasureDataPoint, double>> dependentFunc)
        {
            // Every four-argument constructor defaults the color info to a
            // SeriesColorByMeasuredPointColor built with LightGray.
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<MeasureDataPoint, double>> dependentFunc,
            ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
        }

        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<MeasureDataPoint, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            // Common fields are set before the expression is handled, so a null or empty dataPath
            // throws before any expression work is done.
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupMeasureDataPoint(dependentFunc);
        }

        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<WaveLengthData, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<WaveLengthData, double>> dependentFunc,
            ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
        }

        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<WaveLengthData, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupWaveLengthData(dependentFunc);
        }

        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<SpectrumXYZ, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(Color.LightGray));
        }
        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<SpectrumXYZ, double>> dependentFunc,
            ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);                   
        }

        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<SpectrumXYZ, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupSpectrumXYZ(dependentFunc);
        }


        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, new SeriesColorByMeasuredPointColor(Color.LightGray));
        }

        public SeriesBindingInfo(INotifyPropertyChanged source,
            string dataPath,
            string independentPath,
            Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc,
            ISeriesColorBindInfo seriesColorInfo)
        {
            SetupSeriesBinding(source, dataPath, independentPath, dependentFunc, seriesColorInfo);
            
        }

        private void SetupSeriesBinding(INotifyPropertyChanged source, string dataPath, string independentPath, Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc, ISeriesColorBindInfo seriesColorInfo)
        {
            BasicSetup(source, dataPath, independentPath, seriesColorInfo);
            ReflectionSetupLuminanceDataPoint(dependentFunc);
        }

        #endregion

        #region helper_functions
        void BasicSetup(INotifyPropertyChanged source, string dataPath, string independentPath, ISeriesColorBindInfo seriesColorInfo)
        {
            _Source = source;

            // dataPath is required because DataBinding and GetCurrentBoundObject both start from
            // it; independentPath is stored as given, and GetHashCode tolerates it being null.
            if (string.IsNullOrEmpty(dataPath))
            {
                throw new Exception("dataPath cannot be null or empty");
            }
            DataPath = dataPath;

            this.IndependentPath = independentPath;

            this.TransitionDuration = TimeSpan.FromMilliseconds(StaticChartInfo.ChartDataTrasitionTimeMS);

            // The binding targets the source object along the dotted dataPath.
            DataBinding = new Binding(dataPath);
            DataBinding.Source = source;

            this.SeriesColorInfo = seriesColorInfo;
        }
        void ReflectionSetupMeasureDataPoint(Expression<Func<MeasureDataPoint, double>> dependentFunc)
        {
            PropertyInfo property = null;

            // The typed null only fixes the generic types; the property picked out by the
            // expression supplies DependentPath, so point => point.Y gives "Y".
            property = Cal.CalIO.Utility.GetPropertyInfo(null as MeasureDataPoint, dependentFunc);

            // Compiling once here lets GetMinMax_ call a plain delegate per point rather than
            // working through the expression tree each time.
            EvaluateDataPointFuncMeasure = dependentFunc.Compile();

            DependentPath = property.Name;
        }

        void ReflectionSetupWaveLengthData(Expression<Func<WaveLengthData, double>> dependentFunc)
        {
            // Same pattern for the other three point types: each sets only its own delegate field
            // and takes DependentPath from the selected property's name.
            PropertyInfo property = Utility.GetPropertyInfo<WaveLengthData, double>(null as WaveLengthData, dependentFunc);

            EvaluateDataFuncWaveLength = dependentFunc.Compile();

            DependentPath = property.Name;
        }

        void ReflectionSetupSpectrumXYZ(Expression<Func<SpectrumXYZ, double>> dependentFunc)
        {
            PropertyInfo property = Utility.GetPropertyInfo<SpectrumXYZ, double>(null as SpectrumXYZ, dependentFunc);

            EvaluateDataFuncSpectrumXYZ = dependentFunc.Compile();

            DependentPath = property.Name;
        }

        void ReflectionSetupLuminanceDataPoint(Expression<Func<LuminanceMeasurementDataPoint, double>> dependentFunc)
        {
            PropertyInfo property = Utility.GetPropertyInfo<LuminanceMeasurementDataPoint, double>(null as LuminanceMeasurementDataPoint, dependentFunc);

            EvalutateLuminanceDataPointFunc = dependentFunc.Compile();

            DependentPath = property.Name;
        }
        #endregion

        #region Comparison and GetHashCode stuff
        /// <summary>
        /// Both null gives true and exactly one null gives false; the casts to Object keep these
        /// null tests from calling this operator again.
        /// </summary>
        public static bool operator==(SeriesBindingInfo lhObj, SeriesBindingInfo rhObj)
        {
            if ((Object)lhObj == null || (Object)rhObj == null)
            {
                return ((Object)lhObj == (Object)rhObj);
            }

            // NativeChartSeries and _Source are declared as object, so != here compares
            // references, while the three paths are strings and compare by value. Color info,
            // display style, transition time and the compiled delegates take no part in equality.
            if (lhObj.NativeChartSeries != rhObj.NativeChartSeries) //if comparing to the same object its binding did not change.
            {
                return false;
            }
            
            if(lhObj._Source != rhObj._Source)
            {
                return false;
            }
            
            if(lhObj.DataPath != rhObj.DataPath)
            {
                return false;
            }

            if (lhObj.DependentPath != rhObj.DependentPath)
            {
                return false;
            }
            if (lhObj.IndependentPath != rhObj.IndependentPath)
            {
                return false;
            }

            return true;
        }

        public static bool operator!=(SeriesBindingInfo lhObj, SeriesBindingInfo rhObj)
        {
            return !(lhObj == rhObj);
        }

        /// <summary>
        /// XORs the source hash with the hashes of the non-null paths. NativeChartSeries is left
        /// out, yet equal objects still hash alike because == also requires equal sources and
        /// paths.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = _Source.GetHashCode();

            if (DataPath != null)
            {
                hash ^= DataPath.GetHashCode();
            }

            if(DependentPath != null)
            {
                hash ^= DependentPath.GetHashCode();
            }

            if (IndependentPath != null)
            {
                hash ^= IndependentPath.GetHashCode();
            }

            return hash;
        }

        public override bool Equals(object obj)
        {
            // Any value that is not a SeriesBindingInfo, null included, gives false; otherwise the
            // == operator above decides.
            if (!(obj is SeriesBindingInfo))
            {
                return false;
            }

            return (obj as SeriesBindingInfo) == this;
        }
        #endregion

        public object GetCurrentBoundObject()
        {
            // Starts at the source and replaces currentBoundObj with each segment's value in turn:
            // "A.B[2]" reads property A of the source, then property B of that, then item 2 of the
            // resulting list.
            object currentBoundObj = _Source;
            // Tri-state outcome: null means every segment resolved, false means a segment's value
            // was null, and true means no public property of that name exists on the current
            // object.
            bool? valid = null;
            PropertyInfo invalidProp = null;
            string[] splitPathSegments = DataPath.Split('.');

            if (splitPathSegments != null)
            {
                foreach (string rawSegment in splitPathSegments)
                {
                    string propName; int index;
                    bool indexedProp = this.IsPropNameIndexed(rawSegment, out propName, out index);
                    // Takes the first public property with the segment's name on the runtime type
                    // of the current object, so the walk follows actual types rather than declared
                    // ones.
                    invalidProp = currentBoundObj.GetType().GetProperties().FirstOrDefault(tempProp => tempProp.Name == propName);

                    if (invalidProp != null)
                    {
                        var tempPropVal = invalidProp.GetValue(currentBoundObj, new object[0]);

                        if (indexedProp)
                        {
                            // An indexed segment requires the property value to implement IList,
                            // and an index outside the list throws from the list's own indexer.
                            if (!(tempPropVal is System.Collections.IList))
                            {
                                throw new Exception("Indexed path " + rawSegment + " found but property is of type " + tempPropVal.GetType() + ".");
                            }
                            tempPropVal = (tempPropVal as System.Collections.IList)[index];
                        }

                        // A null value stops the walk, since the next segment could not be looked
                        // up on it.
                        if (tempPropVal == null)
                        {
                            valid = false;
                            break;
                        }

                        currentBoundObj = tempPropVal;
                    }
                    else
                    {
                        valid = true;
                        break;
                    }
                }
            }

            // Only a fully resolved path returns a value; both failure states end in an exception.
            if (!valid.HasValue)
            {
                return currentBoundObj;
            }
            else
            {
                if (valid.Value)
                {
                    throw new Exception(string.Format("Bound Object does not resolve. Last object Type '{0}', " +
                        "Last property name {1} ", currentBoundObj.GetType(), invalidProp.Name));
                }
                else
                {
                    throw new Exception(
                        string.Format("Bound object does not resolve. Prop '{0}' resolved to null on object type '{1}'",
                        invalidProp.Name,
                        currentBoundObj.GetType()));
                }
            }

            
        }

        /// <summary>
        /// Turns the string path section into a prop name and an index.
        /// </summary>
        /// <param name="rawSegment"></param>
        /// <param name="propName">
        /// the name of the property.
        /// </param>
        /// <param name="index"></param>
        /// <returns>
        /// true if rawSegment is indexed. If rawSegment isn't indexed all out parameters
        /// will still be set and index will be -1.
        /// </returns>
        bool IsPropNameIndexed(string rawSegment, out string propName, out int index)
        {
            // Uses the first '[' and the first ']' only. "Reads[3]" gives propName "Reads" and
            // index 3, while a segment lacking either bracket is returned whole with index -1. The
            // text between the brackets goes through int.Parse, so "Reads[x]" throws
            // FormatException.
            index = -1;
            if (rawSegment.Contains('[') && rawSegment.Contains(']'))
            {
                int startIndex = rawSegment.IndexOf('[');
                int endIndex = rawSegment.IndexOf(']');

                string strIndex = rawSegment.Substring(startIndex + 1, endIndex - (startIndex + 1));
                propName = rawSegment.Substring(0, startIndex);
                index = int.Parse(strIndex);
                return true;
            }

            propName = rawSegment;
            return false;
        }

        /// <summary>
        /// This is to get the minimum and maximum values for THIS single series binding for
        /// the dependent value.
        /// </summary>
        /// <param name="Min"></param>
        /// <param name="Max"></param>
        public bool GetMinMax_(out double Min, out double Max, bool UseOnlyMeasuredMin)
        {
            //we set it to the maximum here so a value can only be *less* then max.val.
            double minimum = double.MaxValue;  
            //we set it to the minimum here so a value can only be *more* then min.val.
            double maxinum = double.MinValue;
            // With these sentinels, when no value qualifies Min stays double.MaxValue, Max stays
            // double.MinValue and the method returns false; the return value tells whether the
            // range is real.
            bool validData = false;

            // Resolving the path throws whenever GetCurrentBoundObject does; the result is then
            // tested against each of the three collection types in turn.
            object boundObject = this.GetCurrentBoundObject();

            IEnumerable<MeasureDataPoint> boundPoints = boundObject as IEnumerable<MeasureDataPoint>; //can be null
            if (boundPoints != null)
            {
                foreach (MeasureDataPoint point in boundPoints)
                {
                    double val = double.NaN;

                    // Luminance points use the luminance delegate when one was compiled. Every
                    // other point, and any luminance point on a binding without that delegate,
                    // goes through EvaluateDataPointFuncMeasure, which only the MeasureDataPoint
                    // constructors set.
                    if (point is LuminanceMeasurementDataPoint && this.EvalutateLuminanceDataPointFunc != null)
                    {
                        val = EvalutateLuminanceDataPointFunc(point as LuminanceMeasurementDataPoint);
                    }
                    else
                    {
                        val = EvaluateDataPointFuncMeasure(point);
                    }

                    // NaN values are skipped, and with UseOnlyMeasuredMin only points whose IsSet
                    // is true count. For example, the values 0.2, NaN and 0.8, all set, give Min
                    // 0.2, Max 0.8 and true.
                    if (!double.IsNaN(val))
                    {
                        if ((UseOnlyMeasuredMin && point.IsSet) || (!UseOnlyMeasuredMin))
                        {
                            minimum = Math.Min(minimum, val);
                            maxinum = Math.Max(maxinum, val);
                            validData = true;
                        }
                    }
                }
            }

            // Wavelength and XYZ lists have no NaN or IsSet filter; every element widens the range
            // and marks the data valid.
            IList<WaveLengthData> waveLengthDatas = boundObject as IList<WaveLengthData>; //can be null
            if (waveLengthDatas != null)
            {
                foreach (WaveLengthData wlData in waveLengthDatas)
                {
                    var val = EvaluateDataFuncWaveLength(wlData);
                    minimum = Math.Min(minimum, val);
                    maxinum = Math.Max(maxinum, val);
                    validData = true;
                }
            }
            
            IList<SpectrumXYZ> spectrumXYZDatas = boundObject as IList<SpectrumXYZ>;
            if (spectrumXYZDatas != null)
            {
                foreach (SpectrumXYZ spectrumXYZData in spectrumXYZDatas)
                {
                    var val = EvaluateDataFuncSpectrumXYZ(spectrumXYZData);
                    minimum = Math.Min(minimum, val);
                    maxinum = Math.Max(maxinum, val);
                    validData = true;
                }
            }

            Max = maxinum;
            Min = minimum;

            return validData;
        }
    }
}
