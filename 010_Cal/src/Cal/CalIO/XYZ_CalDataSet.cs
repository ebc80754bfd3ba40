using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// A data set whose patterns are measured as XYZ (or spectra) into a MeasureCollection. The
    /// exported fields are the current point's colorspace properties plus the set's own numbers.
    /// </summary>
    public abstract class XYZ_CalDataSet : CalDataSet, ICalDataSourceProvider
    {
        protected int[] activeDataPoints = new int[0];
        protected string[] activeDataPointNames = new string[0];
        protected readonly ReadOnlyCollection<string> thePropertyNames;
        readonly Type measurePointType;

        public event EventHandler DataPointsUpdated;

        protected XYZ_CalDataSet(IOptionsProvider optionsProvider, MeasureCollection measurements, RunType runType, Type measurePointType)
            : base(measurements.FullColorspace, runType, optionsProvider)
        {
            this.measurePointType = measurePointType;
            Measurements = measurements;
            Measurements.CollectionChanged += myMeasurements_CollectionChanged;
            Measurements.MeasurementChanged += Measurements_MeasurementChanged;
            theOptionsProvider.Options.PropertyChanged += theOptions_PropertyChanged;

            var names = new List<string>(measurements.ColorspaceProperties.Select(prop => prop.Name));
            names.AddRange(DataSetNumbers);
            thePropertyNames = new ReadOnlyCollection<string>(names);
        }

        #region fields for export
        /// <summary>
        /// The set's own numbers, exported beside the point fields.
        /// </summary>
        protected static readonly string[] DataSetNumbers = { nameof(Y_Max), nameof(Y_Min) };

        public virtual string[] PropertyNames { get { return thePropertyNames.ToArray(); } }

        protected abstract PropertyInfo[] DataSetProps { get; }

        /// <summary>
        /// A point field is read from the current measurement, any other name from the set.
        /// </summary>
        public virtual IFieldValue GetPropertyValue(string propertyName)
        {
            PropertyInfo propInfo = measurePointType.GetProperty(propertyName);
            object propertyOwner = CurrentSingleMeasure;
            if (propInfo == null)
            {
                propInfo = DataSetProps.FirstOrDefault(prop => prop.Name == propertyName);
                propertyOwner = this;
            }
            IFieldValue field = SetupReturnField(propInfo, propertyOwner);
            if (field == null)
            {
                throw new Exception("Could not create IField Value for property name " + propertyName);
            }
            return field;
        }

        protected static IFieldValue SetupReturnField(PropertyInfo propInfo, object obj)
        {
            if (propInfo == null)
            {
                return null;
            }
            if (Utility.IsNumericType(propInfo.PropertyType))
            {
                return new BoundDoubleFieldValue(obj, propInfo);
            }
            if (propInfo.PropertyType == typeof(bool) && propInfo.CanWrite)
            {
                return new BoundBoolFieldValue(obj, propInfo);
            }
            return new BoundStringFieldValue(obj, propInfo);
        }

        public virtual double Y_Max { get { return ColorSpace.MaxY; } }
        public virtual double Y_Min { get { return ColorSpace.MinY; } }
        #endregion

        #region active points
        public int[] ActiveDataPoints { get { return activeDataPoints; } }

        /// <summary>
        /// The measured patterns are those of the collection that the mask holds.
        /// </summary>
        internal override void UpdateActiveDataPoints()
        {
            var points = Measurements.Where(point => point.PatternIndex < patternMask.Count && patternMask[point.PatternIndex]).ToList();
            activeDataPoints = points.Select(point => point.PatternIndex).ToArray();
            activeDataPointNames = points.Select(point => point.Label).ToArray();
            OnPropertyChanged(nameof(ActiveDataPoints));
            OnDataPointsUpdated();
        }

        protected void OnDataPointsUpdated()
        {
            DataPointsUpdated?.Invoke(this, EventArgs.Empty);
        }

        public virtual void UpdateCompositePoints()
        {
        }

        public MeasureDataPoint GetSingleMeasureByColorspace(ulong colorspaceIndex)
        {
            return Measurements.GetByColorspaceIndex(colorspaceIndex);
        }
        #endregion

        #region measuring
        internal override void SetData(int setIndex, ReadResult lastRead)
        {
            var spectrum = lastRead as SpectrumReadResult;
            var xyz = lastRead as XYZReadResult;
            if (spectrum != null)
            {
                SetSpectrum_FromPatternIndex(setIndex, new SpectrumReadData(spectrum));
            }
            else if (xyz != null)
            {
                SetXYZ_FromPatternIndex(setIndex, xyz.X, xyz.Y, xyz.Z);
            }
            OnDataChanged();
        }

        protected virtual void SetXYZ_FromPatternIndex(int patternIndex, double X, double Y, double Z)
        {
            Measurements.SetXYZfromPatternIndex(patternIndex, X, Y, Z);
        }

        protected virtual void SetSpectrum_FromPatternIndex(int patternIndex, SpectrumReadData readData)
        {
            Measurements.SetXYZfromPatternIndex(patternIndex, readData);
        }

        internal override bool AllDataInitialized()
        {
            return activeDataPoints.All(index => GetSingleMeasure(index)?.IsSet == true);
        }

        internal override bool CurrentDataInitialized()
        {
            return CurrentSingleMeasure?.IsSet == true;
        }
        #endregion

        #region grayscale alignment
        /// <summary>
        /// Pattern index matched to each expected grayscale step, -1 where none was found.
        /// </summary>
        public List<int> AlignmentPoints { get; protected set; } = new List<int>();
        public int AnchorPoint { get; set; } = -1;
        public double AnchorThreshold { get; set; } = 0.5;
        public double MinThreshold { get; set; } = 0.25;
        public double MaxThreshold { get; set; } = 0.5;
        public bool MissingPeaksToEnd { get; set; }

        public virtual bool FindPointAlignment()
        {
            return false;
        }

        public virtual bool FindMiddleAnchor()
        {
            return false;
        }
        #endregion

        #region persistence
        internal override XML_CalDataSet GetSerializedData()
        {
            var data = GenerateSerializableData(ColorSpace);
            data.DataRunType = theType;
            data.AlignmentPoints = AlignmentPoints.ToList();
            return data;
        }

        internal override bool RestoreSerializedData(XML_CalDataSet PersistedData)
        {
            InRestore = true;
            bool restored = SetColorSpaceFromXMLData(PersistedData, Measurements);
            AlignmentPoints = PersistedData.AlignmentPoints.ToList();
            InRestore = false;
            OnDataChanged();
            OnCursorMoved();
            return restored;
        }

        /// <summary>
        /// Every measured point of a colorspace, as a spectrum when it has one and as raw XYZ
        /// otherwise, keyed by its colorspace index.
        /// </summary>
        protected XML_CalDataSet GenerateSerializableData(Colorspace colorspace)
        {
            var xyzData = new List<XML_DataSet_XYZData>();
            var spectra = new List<XML_DataSet_SpectrumData>();
            foreach (CalculationPoint point in colorspace.MeasuredPoints(theOptionsProvider.Options.Is8Bit).Where(point => point.IsSet))
            {
                if (point.SpectralData.HasData)
                {
                    var spectrum = point.SpectralData.GetSaveData(point.Index);
                    spectrum.ReadTime = point.ReadTime;
                    spectra.Add(spectrum);
                }
                else
                {
                    xyzData.Add(new XML_DataSet_XYZData
                    {
                        IsColorspaceIndex = true,
                        Index = point.Index,
                        X = point.RawX,
                        Y = point.RawY,
                        Z = point.RawZ,
                        ReadTime = point.ReadTime
                    });
                }
            }
            return new XML_CalDataSet { Data = xyzData.ToArray(), SpectrumData = spectra.ToArray() };
        }

        /// <summary>
        /// Puts saved reads back on the points they were taken for; false when a saved read has no
        /// point in the collection.
        /// </summary>
        protected static bool SetColorSpaceFromXMLData(XML_CalDataSet persistedData, MeasureCollection collection)
        {
            bool allFound = true;
            foreach (var xyz in persistedData.Data)
            {
                MeasureDataPoint point = FindPoint(collection, xyz.IsColorspaceIndex, xyz.Index);
                if (point == null)
                {
                    allFound = false;
                    continue;
                }
                point.data.SetXYZ(xyz.X, xyz.Y, xyz.Z);
                point.data.RestoreDateTime(xyz.ReadTime);
            }
            foreach (var spectrum in persistedData.SpectrumData)
            {
                MeasureDataPoint point = FindPoint(collection, spectrum.IsColorspaceIndex, spectrum.Index);
                if (point == null)
                {
                    allFound = false;
                    continue;
                }
                point.SetSpectrum(new SpectrumReadData(spectrum));
                point.data.RestoreDateTime(spectrum.ReadTime);
            }
            return allFound;
        }

        static MeasureDataPoint FindPoint(MeasureCollection collection, bool isColorspaceIndex, ulong index)
        {
            return isColorspaceIndex
                ? collection.FirstOrDefault(point => point.ColorspaceIndex == index)
                : collection.GetByPatternIndex((int)index);
        }
        #endregion

        #region events
        protected override void myMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.myMeasurements_CollectionChanged(sender, e);
            OnMeasurementsChanged();
        }

        protected virtual void OnMeasurementsChanged()
        {
            OnPropertyChanged(nameof(Measurements));
        }

        protected override void OnDataChanged()
        {
            base.OnDataChanged();
            OnMeasurementsChanged();
        }

        protected virtual void theOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void DisposeManaged()
        {
            theOptionsProvider.Options.PropertyChanged -= theOptions_PropertyChanged;
            Measurements.CollectionChanged -= myMeasurements_CollectionChanged;
            Measurements.MeasurementChanged -= Measurements_MeasurementChanged;
            base.DisposeManaged();
        }
        #endregion
    }
}
