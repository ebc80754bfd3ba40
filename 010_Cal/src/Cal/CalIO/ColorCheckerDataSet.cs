/*
 * Holds the measurements of a color-checker run. It extends the XYZ calibration data set with
 * segment paging, a filtered view of the selected segment, per-patch display colors and gamut
 * coverage percentages. A rebuild runs in a chain: UpdateDataSegments sets Segments, whose setter
 * calls SelectSegmentFromCurrent, which sets SelectedSegment, which calls UpdateFilteredPoints,
 * which sets FilteredPoints. A cursor move also reselects the segment, and it passes the
 * measurement that was current before the move to the composite data. The constructor subscribes
 * to option and collection changes, and DisposeManaged removes both handlers.
 */
using CalAppPlatform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    public class ColorCheckerDataSet : XYZ_CalDataSet, ISwatchDataSet, IFilterableDataset, ISegmentedDataSet, INotifyPropertyChanged
    {
        /// <summary>
        /// Copied from the options in UpdateDataSegments and read again by UpdateFilteredPoints, so
        /// filtering uses the same size that built the current segments.
        /// </summary>
        int segmentSize;

        /// <summary>
        /// The base property names followed by the eight coverage property names; PropertyNames
        /// returns this array.
        /// </summary>
        protected string[] fullPropertyNames;
        protected override PropertyInfo[] DataSetProps
        {
            get { return _DataSetProps; }
        }

        /// <summary>
        /// Reflected once for the type, so it includes the coverage properties declared below; the
        /// DataSetProps override returns it.
        /// </summary>
        static PropertyInfo[] _DataSetProps = typeof(ColorCheckerDataSet).GetProperties();
        private ColorCheckerCompDataCollection _CC_CompositeData;
        public ColorCheckerCompDataCollection CC_CompositeData
        {
            get { return _CC_CompositeData; }
        }

        public override void UpdateCompositePoints()
        {
            _CC_CompositeData.UpdateCompositePoints();
        }

        /// <summary>
        /// Passes the measurement recorded as previous by OnCursorMoved; it is null until the
        /// cursor has moved once.
        /// </summary>
        public void UpdateCompositeData()
        {
            _CC_CompositeData.UpdateCompositeData(previous);
        }

        System.Drawing.Color[]    _ActiveDataPointColors;

        MeasureCollection         _FilteredPoints;
        /// <summary>
        /// Starts as segment index 0, so UpdateFilteredPoints has a segment to read before any
        /// segment is selected.
        /// </summary>
        DataSetSegment            _SelectedSegment = new DataSetSegment(0,0,0);

        /// <summary>
        /// Each rebuild stamps its segments with this counter and then increments it, so segments
        /// from successive rebuilds carry different generation values.
        /// </summary>
        int segmentGen = 0;

        ReadOnlyCollection<DataSetSegment> _Segments;

        MeasureDataPoint previous;

        internal ColorCheckerDataSet(Colorspace colorspace, IOptionsProvider optionsProvider) : base(optionsProvider, new ColorCheckerCollection(colorspace), RunType.ColorChecker, typeof(MeasureDataPoint))
        {
            // A placeholder mask with every bit set, one per measurement; UpdateActiveDataPoints
            // replaces it with the collection's own mask.
            patternMask = new BitArray(Measurements.Count, true);
            _CC_CompositeData = new ColorCheckerCompDataCollection(colorspace, Measurements);

            // Must follow the composite collection's creation, because UpdateActiveDataPoints ends
            // by calling UpdateCompositePoints on it.
            UpdateActiveDataPoints();


            List<string> allPropertyNames = new List<string>();
            allPropertyNames.AddRange(thePropertyNames);
            // These strings match the names of the coverage properties declared below.
            allPropertyNames.AddRange(new string[] {
                "Percent_xy",
                "Percent_uv",
                "Percent709_xy",
                "Percent709_uv",
                "PercentP3_xy",
                "PercentP3_uv",
                "Percent2020_xy",
                "Percent2020_uv"

            });

            fullPropertyNames = allPropertyNames.ToArray();

            // Both handlers are removed again in DisposeManaged.
            optionsProvider.Options.UI_Options.PropertyChanged += UI_Options_PropertyChanged;
            Measurements.CollectionChanged += Measurements_CollectionChanged;

            // Builds the segments first; that also selects a segment and sets segmentSize, and
            // UpdateFilteredPoints depends on both.
            UpdateDataSegments();
            UpdateFilteredPoints();
        }

        private void Measurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every collection change event rebuilds the segments, whatever the kind of change.
            UpdateDataSegments();
        }
       
        void UI_Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the segment size option triggers a rebuild; other UI option changes
            // are ignored.
            if (e.PropertyName == "DataSetSegmentSize")
            {
                UpdateDataSegments();
            }
        }

        /// <summary>
        /// Iterates under SyncRoot and returns false at the first unset point; an empty collection
        /// returns true.
        /// </summary>
        internal override bool AllDataInitialized()
        {
            lock (SyncRoot)
            {
                foreach (MeasureDataPoint point in Measurements)
                {
                    if (!point.IsSet)
                        return false;
                }
            }

            return true;

        }

        internal override bool CurrentDataInitialized()
        {
            // With native gamma, every gray patch must be measured before the current patch counts
            // as ready.
            if (theOptionsProvider.Options.GamutUseNativeGamma)
            {
                foreach (MeasureDataPoint point in Measurements)
                {
                    if (point.IsGray && !point.IsSet)
                        return false;
                }
            }

            // Checks only the first patch whose PatternIndex equals PatternCursor.
            return CheckData(Measurements.IndexOf(Measurements.FirstOrDefault((point) => point.PatternIndex == PatternCursor)));

        }

        bool CheckData(int index)
        {
            return ((Measurements[index] as MeasureDataPoint).IsSet);
        }

        public System.Drawing.Color[] ActiveDataPointColors
        {
            get
            {
                return _ActiveDataPointColors;
            }
        }

        public override string[] PropertyNames 
        { 
            get 
            {
                return fullPropertyNames;
            }
        }


        /// <summary>
        /// Each coverage property returns 0 unless the full-saturation option is on and all six
        /// colored points from GetFullSats are set. The white point at index 0 is not passed. This
        /// property uses the user's configured gamut coordinates as the reference; the properties
        /// below use fixed references.
        /// </summary>
        public double Percent_xy
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_xy_Coverage(theOptionsProvider.Options.GamutCoordinates, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        public double Percent_uv
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_uv_Coverage(theOptionsProvider.Options.GamutCoordinates, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        /// <summary>
        /// Same check as above, with Rec. 709/sRGB as the reference gamut.
        /// </summary>
        public double Percent709_xy
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec709_sRGB, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        public double Percent709_uv
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec709_sRGB, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        /// <summary>
        /// Same check as above, with DCI-P3 as the reference gamut.
        /// </summary>
        public double PercentP3_xy
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.DCI_P3, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        public double PercentP3_uv
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.DCI_P3, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        /// <summary>
        /// Same check as above, with Rec. 2020 as the reference gamut.
        /// </summary>
        public double Percent2020_xy
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec2020, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        public double Percent2020_uv
        {
            get
            {
                if (ColorSpace.CS_Options.CC_IncludeFullSat)
                {
                    var points = GetFullSats();
                    if (points[1].IsSet && points[2].IsSet && points[3].IsSet && points[4].IsSet && points[5].IsSet && points[6].IsSet)
                        return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec2020, (points[1]), (points[2]), (points[3]), (points[4]), (points[5]), (points[6]));
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns seven points in a fixed order: white, red, green, blue, yellow, cyan and
        /// magenta. The coverage getters rely on this order through indexes 1 to 6. Each color
        /// takes the candidate with the highest own-channel index through OrderBy then Last. For
        /// example, with BlackLevel 16 and patches where green and blue are 16 and red is 16, 128
        /// and 235, red is the 235 patch. If any selection finds no match, First or Last throws,
        /// and the catch returns the empty list.
        /// </summary>
        List<MeasureDataPoint> GetFullSats()
        {
            List<MeasureDataPoint> tempPoints = new List<MeasureDataPoint>();
            try
            {

                int ws = ColorSpace.CS_Options.WhiteLevel; 
                int bl = ColorSpace.CS_Options.BlackLevel;

                // Takes the first patch flagged as white.
                var whitePoint = Measurements.First((point) => point.IsWhite);
                var redPoint = Measurements.Where((point) => point.GreenIndex == bl && point.BlueIndex == bl).OrderBy((point) => point.RedIndex).Last();
                var greenPoint = Measurements.Where((point) => point.RedIndex == bl && point.BlueIndex == bl).OrderBy((point) => point.GreenIndex).Last();
                var bluePoint = Measurements.Where((point) => point.RedIndex == bl && point.GreenIndex == bl).OrderBy((point) => point.BlueIndex).Last();
                // This filter accepts any patch whose red equals green with blue at BlackLevel. It
                // does not require red to be at WhiteLevel, and ws is unused.
                var yelloPoint = Measurements.Where((point) => point.RedIndex == point.GreenIndex && point.BlueIndex == bl).OrderBy((point) => point.RedIndex).Last();
                // Cyan keeps red at BlackLevel, requires green to equal blue, and takes the
                // highest green index; magenta mirrors this with green at BlackLevel and blue
                // equal to red.
                var cyanPoint = Measurements.Where((point) => point.RedIndex == bl && point.GreenIndex == point.BlueIndex).OrderBy((point) => point.GreenIndex).Last();
                var magePoint = Measurements.Where((point) => point.GreenIndex == bl && point.BlueIndex == point.RedIndex).OrderBy((point) => point.BlueIndex).Last();

                tempPoints = new List<MeasureDataPoint>() { whitePoint, redPoint, greenPoint, bluePoint, yelloPoint, cyanPoint, magePoint };

            } catch { }

            return tempPoints;
        }

        internal override void UpdateActiveDataPoints()
        {
            // If no patch carries the current PatternCursor, the cursor moves to the first patch's
            // pattern index.
            if (Measurements.FirstOrDefault((MeasureDataPoint) => MeasureDataPoint.PatternIndex == PatternCursor) == null)
            {
                PatternCursor = Measurements.FirstOrDefault().PatternIndex;
            }

            // All three arrays are projected from Measurements in the same order, so position i in
            // each describes the same patch.
            activeDataPoints = Measurements.Select((MeasureDataPoint) => MeasureDataPoint.PatternIndex).ToArray();
            activeDataPointNames = Measurements.Select((MeasureDataPoint) => MeasureDataPoint.Label).ToArray();
            _ActiveDataPointColors = Measurements.Select((tempPoint) => tempPoint.sRGB_Color).ToArray();
            patternMask = Measurements.PatternMask;
            OnPropertyChanged("ActiveDataPoints");
            OnPropertyChanged("ActiveDataPointNames");


            OnDataPointsUpdated();
            // Composite points are refreshed last, after listeners have seen the new active
            // points.
            UpdateCompositePoints();
        }

        public MeasureCollection FilteredPoints
        {
            get
            {
                return _FilteredPoints;
            }
            protected set
            {
                // Notifies only when the reference changes; assigning the same collection again
                // raises nothing.
                if (value != _FilteredPoints)
                {
                    _FilteredPoints = value;
                    OnPropertyChanged("FilteredPoints");
                }
            }
        }

        public override void ClearData()
        {
            // After clearing, OnCursorMoved reselects the segment and pushes the previous
            // measurement into the composite data.
            this.ColorSpace.ClearData();
            UpdateCompositePoints();
            OnCursorMoved();
        }

        public void UpdateDataSegments()
        {
            segmentSize = theOptionsProvider.Options.UI_Options.DataSetSegmentSize;

            // Segments use 1-based inclusive bounds. For example, 50 measurements with size 24
            // give ceil(50/24) = 3 segments: 1–24, 25–48 and 49–50, where the last end is clamped
            // to the count.
            int segmentCount = (int)Math.Ceiling(Measurements.Count / (float)segmentSize);

            DataSetSegment[] segments;

            if (Measurements.Count > 0)
            {
                segments = new DataSetSegment[segmentCount];

                for (int i = 0; i < segments.Length; i++)
                {
                    int segmentStart = i * segmentSize + 1;
                    int segmentEnd = segmentStart + segmentSize - 1;

                    segmentEnd = Math.Min(segmentEnd, Measurements.Count);

                    segments[i] = new DataSetSegment(i, segmentStart, segmentEnd, segmentGen);
                }
            }
            else
            {
                // An empty collection still yields one segment, 0 to 0, so Segments is never
                // empty.
                segments = new DataSetSegment[] { new DataSetSegment(0, 0, 0, segmentGen) };
            }

            ++segmentGen;
            // Assigning a new collection runs the setter, which selects the segment holding the
            // current measurement.
            Segments = new ReadOnlyCollection<DataSetSegment>(segments);
        }

        public ReadOnlyCollection<DataSetSegment> Segments
        {
            get
            {
                return _Segments;
            }
            set
            {
                if (value != _Segments)
                {
                    _Segments = value;
                    OnPropertyChanged("Segments");

                    // Reselects after every replacement, because the previously selected segment
                    // belongs to the old collection.
                    SelectSegmentFromCurrent();
                }
            }
        }

        public DataSetSegment SelectedSegment
        {
            get
            {
                return _SelectedSegment;
            }
            set
            {
                if (value != _SelectedSegment)
                {
                    // A null value is not stored, but the change notification is still raised.
                    if (value != null)
                    {
                        _SelectedSegment = value;
                        UpdateFilteredPoints();
                    }

                    OnPropertyChanged("SelectedSegment");
                }
            }
        }

        public bool CGTPatchRandomize { get; set; }

        void UpdateFilteredPoints()
        {
            // Converts the segment index to a 0-based start. For example, with size 24, segment 2
            // and 50 measurements, the start is 48. Since 50 − (48 + 24) < 0, the length is 50 −
            // 48 = 2, so GetRange(48, 2) is used. Full segments take segmentSize items.
            int segStartIndex = SelectedSegment.SegmentIndex * segmentSize;

            int selectedLength = (Measurements.Count - (segStartIndex + segmentSize)) < 0 ? (Measurements.Count - segStartIndex) : segmentSize;
            List<MeasureDataPoint> tempPoints = Measurements.GetRange(segStartIndex, selectedLength);

            FilteredPoints = new FilteredCollection(ColorSpace, tempPoints);
        }

        protected override void OnCursorMoved()
        {
            // The order matters: the base handler runs first, then the segment is reselected, then
            // the composite data receives the measurement from before the move, and only then is
            // previous updated to the new current measurement.
            base.OnCursorMoved();

            SelectSegmentFromCurrent();
            CC_CompositeData.UpdateCompositeData(previous);
            previous = GetCurrentSingleMeasure();
        }

        void SelectSegmentFromCurrent()
        {
            // Adding 1 makes the 0-based position comparable with the 1-based bounds. A current
            // measurement that is not found gives -1 + 1 = 0, which matches only the 0-to-0
            // segment of an empty set.
            int dataIndex = Measurements.IndexOf(CurrentSingleMeasure) + 1;

            if (Segments != null)
            {
                foreach (DataSetSegment segment in Segments)
                {
                    if (dataIndex >= segment.SegmentStart && dataIndex <= segment.SegmentEnd)
                    {
                        SelectedSegment = segment;
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribing keeps later option or collection events from reaching this set after
        /// disposal.
        /// </summary>
        protected override void DisposeManaged()
        {
            theOptionsProvider.Options.UI_Options.PropertyChanged -= UI_Options_PropertyChanged;
            Measurements.CollectionChanged -= Measurements_CollectionChanged;

            base.DisposeManaged();
        }
    }
}
