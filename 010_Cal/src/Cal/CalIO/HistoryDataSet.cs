using Cal;
using CalAppPlatform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// measurement data set used for 1 time calibrator measurement readings
    /// </summary>
    public class HistoryDataSet : CalDataSet, ICalDataSourceProvider, INotifyPropertyChanged, IDatasetDataSource, ISegmentedDataSet, IFilterableDataset
    {
        private int readCount;

        private int lastMeasurementCount;
        private MeasureCollection _FilteredPoints;
        private int segmentSize = 500; 
        private ReadOnlyCollection<DataSetSegment> _Segments;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="optionsProvider"></param>
        public HistoryDataSet(IOptionsProvider optionsProvider) : base(new Colorspace(optionsProvider, false, false), RunType.History, optionsProvider)
        {
            // Subscribes to the shared options object so a change of segment size rebuilds the
            // pages; DisposeManaged removes this handler, or the options would keep this dataset
            // alive.
            optionsProvider.Options.UI_Options.PropertyChanged += UI_Options_PropertyChanged;
            // The collection is built before UpdateDataSegments runs, because segment building
            // reads Measurements.Count.
            Measurements = new HistoryCollection(ColorSpace);
            Measurements.CollectionChanged += Measurements_CollectionChanged;
            UpdateDataSegments();
        }

        private void UI_Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UI_Options.DataSetSegmentSize))
            {
                UpdateDataSegments();
            }
        }

        private void Measurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only a change in count resets the mask and rebuilds segments; an edit that keeps the
            // count keeps the current page and mask.
            if (lastMeasurementCount != Measurements.Count)
            {
                lastMeasurementCount = Measurements.Count;
                // The mask gets one bit per measurement, all set, so every reading counts as
                // active after a resize.
                patternMask = new BitArray(Measurements.Count, true);
                UpdateDataSegments();
            }
            // Raise all INPC for Data Points
            if (!InRestore)
            {
                foreach (string prop in PropertyNames)
                {
                    base.OnPropertyChanged(prop);
                }
            }
            OnDataChanged();
        }

        internal override void SetData(int setIndex, ReadResult lastRead)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Duplicate an existing measurement value 
        /// </summary>
        /// <param name="sourcePoint"><seealso cref="MeasureDataPoint"/> to duplicate</param>
        /// <param name="patternSize">Size of the pattern read.  aperture size</param>
        internal void DuplicateMeasurement(MeasureDataPoint sourcePoint, string patternSize)
        {
            // The duplicate, the cursor move and the counter bump happen under one lock, so two
            // concurrent duplicates cannot receive the same read number.
            lock (syncRoot)
            {
            //create point
            (Measurements as HistoryCollection).DuplicateDataPoint(sourcePoint, readCount, patternSize);
            // The cursor is set to the new point's number before readCount is incremented, so it
            // points at the point just added.
            PatternCursor = readCount;
            readCount++;
            UpdateFilteredPoints();
            }
        }

        /// <summary>
        /// update the collection of <seealso cref="MeasureDataPoint"/> to display
        /// </summary>
        public void UpdateFilteredPoints()
        {
            // SelectedSegment.SegmentIndex is zero based, so page 2 with segmentSize 500 starts at
            // element 1000.
            int first = SelectedSegment.SegmentIndex * segmentSize;
            // The last page is cut short. With 1200 readings and size 500, page 2 gives count 1200
            // - 1000 = 200; full pages give 500.
            int count = Measurements.Count - (first + segmentSize) < 0 ? Measurements.Count - first : segmentSize;

            // GetRange needs first to lie within the collection. An empty collection gives first 0
            // and count 0.
            List<MeasureDataPoint> FilteredList = Measurements.GetRange(first, count);

            FilteredPoints = new FilteredCollection(ColorSpace, FilteredList);
        }

        /// <summary>
        /// Access ordered, filtered measurement data 
        /// </summary>
        public MeasureCollection FilteredPoints { get { return _FilteredPoints; } protected set { if (value != _FilteredPoints) { _FilteredPoints = value; OnPropertyChanged(nameof(FilteredPoints)); } } }

        #region "filesaving"

        internal override XML_CalDataSet GetSerializedData()
        {
            System.Diagnostics.Debug.WriteLine("HistoryDataSet: GetSerializedData Called");
            return new XML_CalDataSet();
        }

        public XML_HistoryDataSet GetHistoryData()
        {
            XML_HistoryDataSet FileOut = new XML_HistoryDataSet();

            List<XML_HistoryDataPoint> DataPointList = new List<XML_HistoryDataPoint>();

            foreach (MeasureDataPoint dp in Measurements)
            {
                XML_HistoryDataPoint dpx = new XML_HistoryDataPoint();
                // Every saved point must carry a HistoryColorspace; the cast gives null for any
                // other colorspace type.
                dpx.ColorspaceData = (dp.colorSpace as HistoryColorspace).GetSerializedData();

                // A point with spectral data is saved as spectral only. Otherwise its raw XYZ is
                // saved, flagged as a colorspace index.
                if (dp.SpectralData.HasData)
                {
                    dpx.SpectralData = dp.SpectralData.GetSaveData(dp.Index);
                    dpx.SpectralData.ReadTime = dp.data.ReadTime;
                }
                else
                {
                    dpx.Data = new XML_DataSet_XYZData();
                    dpx.Data.IsColorspaceIndex = true;
                    dpx.Data.Index = dp.data.Index;
                    dpx.Data.X = dp.data.RawX;
                    dpx.Data.Y = dp.data.RawY;
                    dpx.Data.Z = dp.data.RawZ;
                    dpx.Data.ReadTime = dp.data.ReadTime;
                }
                dpx.Label = dp.Label;
                dpx.PatternIndex = dp.PatternIndex;
                DataPointList.Add(dpx);
            }

            FileOut.HistoryDataPoints = DataPointList.ToArray();

            return FileOut;
        }

        /// <summary>
        /// History data is saved and restored through GetHistoryData and RestoreHistoryData; this
        /// generic path does nothing and reports success.
        /// </summary>
        internal override bool RestoreSerializedData(XML_CalDataSet PersistedData)
        {
            System.Diagnostics.Debug.WriteLine("HistoryDataSet: RestoreSerializedData Called");
            //  these only get serialized in the IFile method. It will call the dataset method directly.
            return true;
        }

        public bool RestoreHistoryData(XML_HistoryDataSet data)
        {
            (Measurements as HistoryCollection).ClearData();

            foreach (XML_HistoryDataPoint SaveSpec in data.HistoryDataPoints)
            {
                // Each point gets its own colorspace, rebuilt from its own saved record.
                HistoryColorspace xc = new HistoryColorspace(SaveSpec);
                MeasureDataPoint TestPoint = new MeasureDataPoint(xc, SaveSpec.PatternIndex, SaveSpec.Index, false);
                TestPoint.Label = SaveSpec.Label;
                (Measurements as HistoryCollection).AddRestoredPoint(TestPoint);
                readCount = Math.Max(readCount, SaveSpec.PatternIndex + 1);
            }

            return true;
        }

        #endregion


        /// <summary>
        /// Check if current data has been initialized
        /// </summary>
        /// <returns>Whether the calibrator has been "readied" for the dataset type</returns>
        internal override bool CurrentDataInitialized()
        {
            return false;
        }

        /// <summary>
        /// Check if all data has been initialized
        /// </summary>
        /// <returns>Whether the calibrator has been "readied" for the dataset type</returns>
        internal override bool AllDataInitialized()
        {
            return false;
        }

        public override MeasureDataPoint GetCurrentSingleMeasure()
        {
            return GetSingleMeasure(PatternCursor);
        }

        /// <summary>
        /// Get a single measurement at a given index
        /// </summary>
        /// <param name="index"><see cref="MeasureDataPoint.PatternIndex"/> to get</param>
        /// <returns><seealso cref="MeasureDataPoint"/> at the requested <see cref="MeasureDataPoint.PatternIndex"/></returns>
        public override MeasureDataPoint GetSingleMeasure(int index)
        {
            // An unknown pattern index falls back to the first reading and moves the cursor there.
            // With no readings yet there is none, and null is returned.
            MeasureDataPoint ndx = Measurements.GetByPatternIndex(index);
            if (ndx == null && Measurements.Count > 0)
            {
                ndx = Measurements.First();
                PatternCursor = ndx.PatternIndex;
            }
            return ndx;
        }

        internal override void UpdateActiveDataPoints()
        {
        }

        protected override void myMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //update page
            UpdateFilteredPoints();
        }

        /// <summary>
        /// Try to get a single measure value. For newer collections
        /// </summary>
        /// <param name="index">index for the measurement requested</param>
        /// <param name="point">the requested measurement</param>
        /// <returns>True if <see cref="MeasureDataPoint"/> was retrieved</returns>
        public override bool TryGetSingleMeasure(int index, out MeasureDataPoint point)
        {
            point = Measurements.GetByPatternIndex(index);
            return point != null;
        }

        /// <summary>
        /// event generated when the cursor is moved for this dataset or any of it's contained measurements
        /// </summary>
        protected override void OnCursorMoved()
        {
            // The active list holds exactly the reading at the cursor.
            MeasurementsSingle = new List<MeasureDataPoint>() { CurrentSingleMeasure };
            base.OnCursorMoved();
        }

        /// <summary>
        /// measurement points that are currently active for this dataset
        /// </summary>
        public List<MeasureDataPoint> MeasurementsSingle
        {
            get
            {
                //We can get some unpleasant endless loops if this starts returning empty or null measurements.
                if ((_MeasurementsSingle == null) || (_MeasurementsSingle.Count == 0))
                {
                    return new List<MeasureDataPoint>() { GetCurrentSingleMeasure() };
                }
                return _MeasurementsSingle;
            }
            protected set
            {
                if (_MeasurementsSingle != value)
                {
                    // A null value is not stored, but the change is still announced.
                    if (value != null)
                    {
                        _MeasurementsSingle = value;
                    }
                    OnPropertyChanged(nameof(MeasurementsSingle));
                }
            }
        }


        private List<MeasureDataPoint> _MeasurementsSingle = new List<MeasureDataPoint>();

        /// <summary>
        /// Clean up managed resources
        /// </summary>
        protected override void DisposeManaged()
        {
            // Unhooks the options handler added in the constructor so the shared options object
            // does not keep this dataset alive.
            theOptionsProvider.Options.UI_Options.PropertyChanged -= UI_Options_PropertyChanged;
            if (Measurements != null)
            {
                Measurements.MeasurementChanged -= Measurements_MeasurementChanged;
                Measurements.CollectionChanged -= myMeasurements_CollectionChanged;
            }
            Measurements.Dispose();
            base.DisposeManaged();
        }

        #region IDatasetDataSource

        /// <summary>
        /// full list of property names 1:1 with GetPropertyValue IFieldValue collection
        /// </summary>
        protected static readonly ReadOnlyCollection<string> thePropertyNames = GetPropertyNames();

        /// <summary>
        /// Populate list of property names for this dataset type
        /// </summary>
        /// <returns></returns>
        protected static ReadOnlyCollection<string> GetPropertyNames()
        {
            List<string> propNames = new List<string>();

            // Colorspace fields come first, then the dataset-level brightness fields.
            // GetPropertyValue looks in the data point first and in this dataset second.
            propNames.AddRange(MeasureDataPoint.ColorspacePropertyNames.ToList());       // Add fields from colorspace

            List<string> tempNames = new List<string>()
            {
                nameof(Y_Max), nameof(fL_Y_Max), nameof(Unit_Y_Max),
                nameof(Y_Min), nameof(fL_Y_Min), nameof(Unit_Y_Min)
            };
            propNames.AddRange(tempNames);

            return new ReadOnlyCollection<string>(propNames);
        }

        /// <summary>
        /// full list of property names 1:1 with GetPropertyValue IFieldValue collection
        /// </summary>
        public string[] PropertyNames => thePropertyNames.ToArray();

        // simplify code with pre-cached property list
        private static PropertyInfo[] _DataSetProps = typeof(HistoryDataSet).GetProperties();
        protected PropertyInfo[] DataSetProps => _DataSetProps;

        /// <summary>
        /// Get the Data Value for the given measurement and property name
        /// </summary>
        /// <param name="propertyName">property name to get the data for</param>
        /// <returns><see cref="IFieldValue"/> Object for holding property data</returns>
        public virtual IFieldValue GetPropertyValue(string propertyName)
        {
            //Try to find property name in Measurement DataPoint
            PropertyInfo propInfo = default;
            object propertyOwner = null;

            propInfo = MeasurementDataPointType.GetProperty(propertyName);
            if (propInfo != null)
            {
                propertyOwner = CurrentSingleMeasure;
            }
            else
            {
                //Search for property in DatSet
                propInfo = DataSetProps.First(tempProp => tempProp.Name == propertyName);
                propertyOwner = this;
            }

            IFieldValue field = SetupReturnField(propInfo, propertyOwner);
            if (field == null)
            {
                throw new Exception($"Could not create IField Value for property name {propertyName}");
            }
            return field;
        }

        // prevent having to creat a mirror typeof property
        private static Type MeasurementDataPointType = typeof(MeasureDataPoint);

        /// <summary>
        /// Create, setup return data value field
        /// </summary>
        /// <param name="propInfo">Object's property to get data value from</param>
        /// <param name="obj">Object to retrieve value from</param>
        /// <returns><see cref="IFieldValue"/> with information populated</returns>
        protected static IFieldValue SetupReturnField(PropertyInfo propInfo, object obj)
        {
            if (propInfo == null)
            {
                return null;
            }
            IFieldValue field = null;
            if (propInfo != null)
            {
                // Numeric properties bind as doubles. Only writable bools bind as bools; read-only
                // bools fall through to strings.
                if (Utility.IsNumericType(propInfo.PropertyType))
                {
                    field = new BoundDoubleFieldValue(obj, propInfo);
                }
                else if (propInfo.PropertyType == typeof(bool) && propInfo.CanWrite)
                {
                    field = new BoundBoolFieldValue(obj, propInfo);
                }
                else
                {
                    field = new BoundStringFieldValue(obj, propInfo);
                }
            }
            return field;
        }

        #region Localized Field Names
        static Dictionary<Type, List<KeyValuePair<string, string>>> _LocalizedPropertyName = new Dictionary<Type, List<KeyValuePair<string, string>>>();
        /// <summary>
        /// Retrieve a list of localized field names associated with this dataset
        /// </summary>
        /// <remarks>
        /// Checks both a static collection grouped by concrete type and a list names associated with this IPatternDataSource instance.
        /// </remarks>
        /// <returns>localized field names</returns>
        public List<KeyValuePair<string, string>> LocalizedPropertyName
        {
            get
            {
                Type dataSetType = GetType();
                // Double-checked under a lock, so the list for each concrete type is built once.
                // The first check reads the dictionary without the lock.
                if (!_LocalizedPropertyName.ContainsKey(dataSetType))
                {
                    lock (_LocalizedPropertyName)
                    {
                        if (!_LocalizedPropertyName.ContainsKey(dataSetType))
                        {
                            // Create list of KeyValuePairs 1:1 with this.Propertynames matching field names to localized names
                            List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
                            foreach (string ColumnName in PropertyNames)
                            {
                                // Each entry pairs a field name with its display name, in
                                // PropertyNames order.
                                properties.Add(new KeyValuePair<string, string>(ColumnName, CalAppPlatform.Localizer.GetDataDisplayName(ColumnName)));
                            }
                            _LocalizedPropertyName.Add(dataSetType, properties);
                        }
                    }
                }

                return _LocalizedPropertyName[dataSetType];
            }
        }
        #endregion
        #endregion
        #region ISegmentedDataSet

        /// <summary>
        /// Update the collection of segments
        /// </summary>
        public void UpdateDataSegments()
        {
            // Segment size is reread from options on every rebuild. A size of 0 makes the float
            // division infinite.
            segmentSize = theOptionsProvider.Options.UI_Options.DataSetSegmentSize;
            // Example: 1200 readings with size 500 give ceil(2.4) = 3 segments.
            int segmentCount = (int)Math.Ceiling((float)Measurements.Count / (float)segmentSize);
            DataSetSegment[] segments;
            if (Measurements.Count > 0)
            {
                segments = new DataSetSegment[segmentCount];
                for (int ndx = 0; ndx < segments.Length; ndx++)
                {
                    // Segment bounds are one based and inclusive. With size 500, segment 1 covers
                    // 501 to 1000, and the last is capped at Count, so 1200 readings give 1001 to
                    // 1200.
                    int first = ndx * segmentSize + 1;
                    int last = first + segmentSize - 1; //minus 1 because we don't want to overlap by 1.  0 index
                    last = Math.Min(last, Measurements.Count);   //Limit the last one to the number of measurements
                    segments[ndx] = new DataSetSegment(ndx, first, last);
                }
            }
            else
            {
                // An empty history still has one segment (0, 0, 0), so Last() in the Segments
                // setter never meets an empty list.
                segments = new DataSetSegment[] { new DataSetSegment(0, 0, 0) };
            }
            Segments = new ReadOnlyCollection<DataSetSegment>(segments);
        }

        public ReadOnlyCollection<DataSetSegment> Segments
        {
            get { return _Segments; }
            set
            {
                if (_Segments != value)
                {
                    _Segments = value;
                    OnPropertyChanged(nameof(Segments));
                    // A new segment list always selects the newest page, so fresh readings stay in
                    // view.
                    SelectedSegment = _Segments.Last();
                }
            }
        }

        DataSetSegment _SelectedSegment = new DataSetSegment(0, 0, 0);

        public DataSetSegment SelectedSegment
        {
            //Selected segments might be bad because of Gamut mode
            get { return _SelectedSegment; }
            set
            {
                if (value != _SelectedSegment)
                {
                    // A null selection is ignored, but the change is still announced.
                    if (value != null)
                    {
                        _SelectedSegment = value;
                        UpdateFilteredPoints();
                    }
                    OnPropertyChanged(nameof(SelectedSegment));
                }
            }
        }
        #endregion
        #region History Specific


        public virtual double Y_Max
        {
            get
            {
                if (Measurements.Count > 0)
                {
                    return Measurements.Max(point => point.Y);
                }
                return 0;
            }
        }

        public virtual double fL_Y_Max
        {
            get
            {
                return Formulas.ftL(Y_Max);
            }
        }

        public virtual double Unit_Y_Max
        {
            get
            {
                // Any unit other than fc or nits, including foot-lamberts, falls to the
                // foot-lambert conversion.
                switch (theOptionsProvider.Options.UI_Options.LumaUnit)
                {
                    default:
                        return Formulas.ftL(Y_Max);
                    case LumaUnits.fc:
                        return Formulas.ftC(Y_Max);
                    case LumaUnits.cdm:
                        return Y_Max;
                }
            }
        }


        public virtual double Y_Min
        {
            get
            {
                if (Measurements.Count > 0)
                {
                    return Measurements.Min(point => point.Y);
                }
                return 0;
            }
        }

        public virtual double fL_Y_Min
        {
            get
            {
                return Formulas.ftL(Y_Min);
            }
        }

        public virtual double Unit_Y_Min
        {
            get
            {
                switch (theOptionsProvider.Options.UI_Options.LumaUnit)
                {
                    default:
                        return Formulas.ftL(Y_Min);
                    case LumaUnits.fc:
                        return Formulas.ftC(Y_Min);
                    case LumaUnits.cdm:
                        return Y_Min;
                }
            }
        }

        #endregion   
        public override void ClearData()
        {
            base.ClearData();
            (Measurements as HistoryCollection).ClearData();
            // After a clear, numbering restarts at 1, while a new dataset starts readCount at 0.
            readCount = 1;
        }

    }

}
