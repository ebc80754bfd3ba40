/*
 * Keeps seven measurement ramps, one per gamut color from white through yellow, and lets the
 * caller measure them one run at a time. Each run is a collection of pattern points, and
 * CurrentRunIndex picks the one that the cursor, filtered view, active point list and incoming XYZ
 * or spectrum readings use. SetRamps is the single path that switches runs: it rebuilds the
 * filtered view, stores the index and calls UpdateActiveDataPoints, which realigns the cursor and
 * mask and refreshes the composite data. The static overloads apply the same step to an array of
 * data sets while all of them are locked, and the Percent properties turn the last point of each
 * colored ramp into gamut coverage figures.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;

using CalAppPlatform;

namespace Cal.CalIO
{
    public class GamutLuminanceRampsDataSet : XYZ_CalDataSet, IMultiRunDataSet, IFilterableDataset, IDisposable
    {
        /// <summary>
        /// Base property names followed by the eight coverage property names, built once in the
        /// constructor and returned by PropertyNames.
        /// </summary>
        private readonly string[] fullPropertyNames;

        /// <summary>
        /// The white ramp is the collection the base constructor receives; the other six are
        /// created in the constructor, and all seven are disposed in DisposeManaged.
        /// </summary>
        private GamutLuminanceRampCollection whiteMeasurementCollection;
        private GamutLuminanceRampCollection redMeasurementCollection;
        private GamutLuminanceRampCollection greenMeasurementCollection;
        private GamutLuminanceRampCollection blueMeasurementCollection;
        private GamutLuminanceRampCollection cyanMeasurementCollection;
        private GamutLuminanceRampCollection magentaMeasurementCollection;
        private GamutLuminanceRampCollection yellowMeasurementCollection;
        /// <summary>
        /// Composite view across all seven ramps, refreshed whenever the active points change or
        /// data is cleared.
        /// </summary>
        private LuminanceCompositeDataCollection compositeData;

        /// <summary>
        /// Computed once per type by reflection and shared by all instances, so the public coverage
        /// properties below are part of this list.
        /// </summary>
        private static PropertyInfo[] _DataSetProps = typeof(GamutLuminanceRampsDataSet).GetProperties();
        protected override PropertyInfo[] DataSetProps { get { return _DataSetProps; } }

        public GamutLuminanceRampCollection WhiteMeasurementCollection { get => whiteMeasurementCollection; }
        public GamutLuminanceRampCollection RedMeasurementCollection { get => redMeasurementCollection; }
        public GamutLuminanceRampCollection GreenMeasurementCollection { get => greenMeasurementCollection; }
        public GamutLuminanceRampCollection BlueMeasurementCollection { get => blueMeasurementCollection; }
        public GamutLuminanceRampCollection CyanMeasurementCollection { get => cyanMeasurementCollection; }
        public GamutLuminanceRampCollection MagentaMeasurementCollection { get => magentaMeasurementCollection; }
        public GamutLuminanceRampCollection YellowMeasurementCollection { get => yellowMeasurementCollection; }
        public LuminanceCompositeDataCollection CompositeData { get => compositeData; }

        public override void UpdateCompositePoints()
        {
            CompositeData.UpdateCompositePoints();
        }

        /// <summary>
        /// The base receives a white ramp as Measurements, which is captured here and then replaced
        /// by an aggregate over all seven ramps.
        /// </summary>
        internal GamutLuminanceRampsDataSet(Colorspace colorspace, IOptionsProvider options)
            : base(options, new GamutLuminanceRampCollection(colorspace, GamutColor.White), RunType.GamutLuminanceRamps, typeof(LuminanceMeasurementDataPoint))
        {
            this.theOptionsProvider = options;
            // Starting mask from the options; UpdateActiveDataPoints later overwrites it with the
            // mask of the selected ramp.
            this.patternMask = this.theOptionsProvider.Options.SelectedGamutRampLevels.PatternMask;

            whiteMeasurementCollection = this.Measurements as GamutLuminanceRampCollection;

            redMeasurementCollection = new GamutLuminanceRampCollection(colorspace, GamutColor.Red);
            greenMeasurementCollection = new GamutLuminanceRampCollection(colorspace, GamutColor.Green);
            blueMeasurementCollection = new GamutLuminanceRampCollection(colorspace, GamutColor.Blue);
            cyanMeasurementCollection = new GamutLuminanceRampCollection(colorspace, GamutColor.Cyan);
            magentaMeasurementCollection = new GamutLuminanceRampCollection(colorspace, GamutColor.Magenta);
            yellowMeasurementCollection = new GamutLuminanceRampCollection(colorspace, GamutColor.Yellow);

            // Built before SetRamps runs, because SetRamps ends in UpdateActiveDataPoints, which
            // calls UpdateCompositePoints on this object.
            compositeData = new LuminanceCompositeDataCollection(colorspace,
                whiteMeasurementCollection, redMeasurementCollection, greenMeasurementCollection,
                blueMeasurementCollection, cyanMeasurementCollection, magentaMeasurementCollection,
                yellowMeasurementCollection);

            // From here on Measurements covers every ramp, while navigation and readings go
            // through GetCollection and the current run.
            this.Measurements = new AggregatingCollection(colorspace,
                new MeasureCollection[] { whiteMeasurementCollection, redMeasurementCollection, greenMeasurementCollection,
                    blueMeasurementCollection, cyanMeasurementCollection, magentaMeasurementCollection,
                    yellowMeasurementCollection} );

            this.SetRamps(GamutColor.White);

            List<string> thePropBuilder = new List<string>();
            // These strings match the names of the coverage properties below, so each entry lines
            // up with a property that reflection can find.
            string[] addedProps = new string[] { "Percent_xy", "Percent_uv",
                                                    "Percent709_xy", "Percent709_uv",
                                                    "PercentP3_xy", "PercentP3_uv",
                                                    "Percent2020_xy", "Percent2020_uv"};
            thePropBuilder.AddRange(thePropertyNames);
            thePropBuilder.AddRange(addedProps);
            fullPropertyNames = thePropBuilder.ToArray();

            this.UpdateActiveDataPoints();
        }

       /// <summary>
       /// Waits up to 50 ms for syncRoot; if another thread holds it longer, the ramp refresh is
       /// skipped for this change and only the base handling runs.
       /// </summary>
       protected override void myMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
             base.myMeasurements_CollectionChanged(sender, e);
            
            // Force an update of all the gamut stuff.
            if (Monitor.TryEnter(syncRoot, 50))
            { 
                try
                {
                    // Reselects the current run so that the filtered view, active points and
                    // composites reflect the changed collection.
                    this.SetRamps((GamutColor)CurrentRunIndex);
               }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
           
        }

        /// <summary>
        /// Moves every data set to the same color while all are locked; it stops at the first set
        /// that reports false, and the finally block unlocks even on that early return.
        /// </summary>
        public static bool SetRamps(GamutColor color, GamutLuminanceRampsDataSet[] data)
        {
            LockData(data);

            try
            {
                foreach (var item in data)
                {
                    if (!item.SetRamps(color))
                        return false;
                }
            }
            finally
            {
                UnlockData(data);
            }
            return true;
        }

        /// <summary>
        /// Only the state change is done under syncRoot; the property and cursor notifications are
        /// raised after the lock is released. The shown body returns true every time it completes.
        /// </summary>
        public bool SetRamps(GamutColor color)
        {
            lock (syncRoot)
            {
                MeasureCollection c = GetCollection(color);

                // A new filtered view is made for each switch; the FilteredPoints setter disposes
                // the view it replaces.
                FilteredPoints = new FilteredCollection(this.ColorSpace, c);
                CurrentRunIndex = (int)color;

                UpdateActiveDataPoints();
            }

            OnPropertyChanged("CurrentRunIndex");
            OnCursorMoved();

            return true;
        }

        /// <summary>
        /// Puts the cursor on the first active pattern, returning false only when the current run
        /// has no active points.
        /// </summary>
        internal override bool GoToFirstPattern()
        {
            lock (SyncRoot)
            {
                // Empty
                if (this.activeDataPoints.Length == 0)
                    return false;

                // Active points are pattern indexes in collection order, so the first entry is the
                // lowest stimulus the run measures.
                int idx0 = this.activeDataPoints[0];

                // Black measured, so skip to next item
                if (idx0 == Utility.GetBitFromPercent(0, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels) && CurrentRunIndex != 0)
                    idx0 = this.activeDataPoints[1];

                this.PatternCursor = idx0;
                OnCursorMoved();
                return true;
            }
        }

        /// <summary>
        /// Maps a color to its ramp; any value outside the seven colors falls back to the white
        /// ramp.
        /// </summary>
        private MeasureCollection GetCollection(GamutColor color)
        {
            switch (color)
            {
                case GamutColor.White:
                    return this.WhiteMeasurementCollection;

                case GamutColor.Red:
                    return this.RedMeasurementCollection;

                case GamutColor.Green:
                    return this.GreenMeasurementCollection;

                case GamutColor.Blue:
                    return this.BlueMeasurementCollection;

                case GamutColor.Cyan:
                    return this.CyanMeasurementCollection;

                case GamutColor.Magenta:
                    return this.MagentaMeasurementCollection;

                case GamutColor.Yellow:
                    return this.YellowMeasurementCollection;

                default:
                    return this.WhiteMeasurementCollection;
            }
        }

        /// <summary>
        /// Extends the base pattern name with the stimulus unit and run color, for example name 50
        /// on the red run in percent mode becomes "50% Red", and in a bit unit it becomes the
        /// localized LEVEL text, then "50 Red".
        /// </summary>
        internal override ISourcePattern GetCurrentPattern()
        {
            // replace name with Ramp level
            RGB_SourcePattern pattern = (RGB_SourcePattern)base.GetCurrentPattern();

            if (theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit
                || theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit10
                || theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit12)
            {
                pattern.PatternName = Localizer.LOC("LEVEL") + " " + pattern.PatternName + " " + ((GamutColor)this.CurrentRunIndex).ToString();
            }
            else
            {
                pattern.PatternName = pattern.PatternName + "% " + ((GamutColor)this.CurrentRunIndex).ToString();
            }

            return pattern;
        }

        /// <summary>
        /// Advances the cursor within the current run, and after the last point of a run moves on
        /// to the next color; it returns false when the cursor is not among the active points or
        /// when the yellow run is finished.
        /// </summary>
        internal override bool NextPattern()
        {
            lock (SyncRoot)
            {
                if (this.activeDataPoints == null)
                    return false;

                // Dose patternCursor exists in current levels
                if (this.activeDataPoints.Contains(PatternCursor))
                {
                    // select next level, 
                    // or step to next "run/collection" 
                    // or no more patterns to measure = return false

                    // in this list
                    int index = Array.IndexOf(this.activeDataPoints, PatternCursor);

                    // move to next level
                    if (index < this.activeDataPoints.Length - 1)
                    {
                        // Still inside the run: step to the next active pattern index, which need
                        // not be the next integer.
                        PatternCursor = this.activeDataPoints[index + 1];
                        return true;
                    }
                    else
                    {
                        // Are we on yellow
                        if (CurrentRunIndex != (int)GamutColor.Yellow)
                        {
                            // move to next run
                            this.SetRamps(CurrentRunIndex + (GamutColor)1);
                            // SetRamps has just replaced activeDataPoints with the new run's list,
                            // so this picks that run's first point, or 0 if the list is empty.
                            PatternCursor = this.activeDataPoints.FirstOrDefault();
                            return true;
                        }
                        else
                            return false;
                    }
                }
                return false;
            }
        }

        MeasureCollection _FilteredPoints;

        /// <summary>
        /// Filtered view of the current run's collection that the property change reports.
        /// </summary>
        public MeasureCollection FilteredPoints
        {
            get { return _FilteredPoints; }
            set
            {
                // Assigning the same instance does nothing, so a view is never disposed while it
                // is still the current one.
                if (value != _FilteredPoints)
                {
                    MeasureCollection oldPoints = _FilteredPoints;
                    _FilteredPoints = value;

                    // The change is raised on the UI sync queue, and the old view is disposed only
                    // in that posted delegate, after the notification, so it stays usable until
                    // then.
                    CalUISync.Instance.DoPostAsync_(delegate(object a)
                    {
                        OnPropertyChanged("FilteredPoints");

                        if (oldPoints != null)
                            oldPoints.Dispose();
                    });

                }
            }
        }

        /// <summary>
        /// True when the cursor sits on the pattern index that Utility gives for 100% under the
        /// current bit depth and level range.
        /// </summary>
        internal bool At100Percent
        {
            get
            {
                return Utility.GetBitFromPercent(100, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels) == PatternCursor;
            }
        }

        /// <summary>
        /// Moves the cursor to the 100% pattern only if the current run's mask enables that index;
        /// otherwise the cursor stays put and false is returned.
        /// </summary>
        internal bool GoTo100Percent()
        {
            lock (SyncRoot)
            {
                // 100% pattern index
                int patternIndex = Utility.GetBitFromPercent(100, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels);

                // Is this a valid level to measure.
                if (this.patternMask[patternIndex])
                {
                    PatternCursor = patternIndex;
                    OnCursorMoved();
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Same lock, stop-at-first-false and unlock pattern as the static SetRamps; sets before a
        /// failing one have already moved.
        /// </summary>
        internal static bool GoTo100Percent(GamutLuminanceRampsDataSet[] theDataSets)
        {
            LockData(theDataSets);

            try
            {
                for (int ii = 0; ii < theDataSets.Length; ii++)
                {
                    if (!theDataSets[ii].GoTo100Percent())
                        return false;
                }
            }
            finally
            {
                UnlockData(theDataSets);
            }
            return true;
        }

        /// <summary>
        /// Looks only at the point under the cursor in the current run.
        /// </summary>
        internal override bool CurrentDataInitialized()
        {
            return this.CurrentSingleMeasure.IsSet;
        }

        /// <summary>
        /// True only when every point of all seven ramps has been set; a ramp with no points counts
        /// as complete because Any finds nothing.
        /// </summary>
        internal override bool AllDataInitialized()
        {
            // Were they are all set
            if (whiteMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            if (redMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            if (greenMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            if (blueMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            if (cyanMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            if (magentaMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            if (yellowMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            return true;
        }

        /// <summary>
        /// Same check as AllDataInitialized, limited to the white ramp.
        /// </summary>
        internal bool IsWhiteInitalized()
        {
            if (whiteMeasurementCollection.Any((MeasureDataPoint) => { return !MeasureDataPoint.IsSet; }))
                return false;

            return true;
        }

        /// <summary>
        /// Run index 0 is passed as a GamutColor, which is the first run that PrevRun can reach.
        /// </summary>
        public bool GotoFirstRun()
        {
            return SetRamps(0);
        }

        /// <summary>
        /// Moves every data set to run 0 under one lock, stopping at the first set that returns
        /// false.
        /// </summary>
        internal static bool GotoFirstRun(GamutLuminanceRampsDataSet[] theDataSets)
        {
            LockData(theDataSets);

            try
            {
                for (int ii = 0; ii < theDataSets.Length; ii++)
                {
                    if (!theDataSets[ii].GotoFirstRun())
                        return false;
                }
            }
            finally
            {
                UnlockData(theDataSets);
            }
            return true;
        }

        /// <summary>
        /// Refuses to step below run index 0 and leaves the current run unchanged in that case.
        /// </summary>
        public bool PrevRun()
        {
            int current = CurrentRunIndex;

            if (current - 1 < 0)
                return false;
            else
                return SetRamps((GamutColor)(current - 1));
        }

        /// <summary>
        /// Steps every data set back one run; a set already on run 0 returns false and ends the
        /// loop with the sets before it already moved.
        /// </summary>
        internal static bool PrevRun(GamutLuminanceRampsDataSet[] theDataSets)
        {
            LockData(theDataSets);

            try
            {
                for (int ii = 0; ii < theDataSets.Length; ii++)
                {
                    if (!theDataSets[ii].PrevRun())
                        return false;
                }
            }
            finally
            {
                UnlockData(theDataSets);
            }
            return true;
        }

        /// <summary>
        /// Refuses to step past run index 6, the last of the seven ramps kept here.
        /// </summary>
        public bool NextRun()
        {
            int current = CurrentRunIndex;

            if (current + 1 > 6)
                return false;
            else
                return SetRamps((GamutColor)(current + 1));
        }

        /// <summary>
        /// Steps every data set forward one run; the first set that is already on the last run ends
        /// the loop with false.
        /// </summary>
        internal static bool NextRun(GamutLuminanceRampsDataSet[] theDataSets)
        {
            LockData(theDataSets);

            try
            {
                for (int ii = 0; ii < theDataSets.Length; ii++)
                {
                    if (!theDataSets[ii].NextRun())
                        return false;
                }
            }
            finally
            {
                UnlockData(theDataSets);
            }
            return true;
        }

        public bool GotoLastRun()
        {
            return SetRamps(GamutColor.Yellow);
        }

        /// <summary>
        /// Clears the color space data, then refreshes composites and raises a cursor event so
        /// views redraw from the cleared values.
        /// </summary>
        public override void ClearData()
        {
            ColorSpace.ClearData();

            this.UpdateCompositePoints();

            OnCursorMoved();
        }

        /// <summary>
        /// Moves every data set to the yellow run under one lock, with the same early-stop behavior
        /// as the other group moves.
        /// </summary>
        internal static bool GotoLastRun(GamutLuminanceRampsDataSet[] theDataSets)
        {
            LockData(theDataSets);

            try
            {
                for (int ii = 0; ii < theDataSets.Length; ii++)
                {
                    if (!theDataSets[ii].GotoLastRun())
                        return false;
                }
            }
            finally
            {
                UnlockData(theDataSets);
            }
            return true;
        }

        /// <summary>
        /// Only an upper bound of 6 is checked here before the index is cast to a color.
        /// </summary>
        public bool GotoRun(int runIndex)
        {
            if (runIndex > 6)
                return false;

            return SetRamps((GamutColor)runIndex);
        }

        /// <summary>
        /// Stored as an int and cast to GamutColor wherever a ramp is needed; only this class and
        /// subclasses may change it.
        /// </summary>
        int _CurrentRunIndex = 0;
        public int CurrentRunIndex
        {
            protected set { _CurrentRunIndex = value; }
            get { return _CurrentRunIndex; }
        }

        /// <summary>
        /// Rebuilds the active point list and mask from the selected ramp and then raises the
        /// change events and composite refresh that views depend on.
        /// </summary>
        internal override void UpdateActiveDataPoints()
        {
            MeasureCollection c = GetCollection((GamutColor)CurrentRunIndex);

            // If there is not a pattern that corresponds to the PatternCursor, 
            // e.g. 100% is a diff percentage for the white ramps than the color ramps
            if (c.FirstOrDefault((MeasureDataPoint) => { return MeasureDataPoint.PatternIndex == this.PatternCursor; }) == null)
            {
                // just select the first point in the c as the first point to measure.
                this.PatternCursor = c.FirstOrDefault().PatternIndex;
            }

            // Pattern indexes in the ramp's own order; NextPattern and GoToFirstPattern walk this
            // array.
            this.activeDataPoints = c.Select(MeasureDataPoint => MeasureDataPoint.PatternIndex).ToArray();
            patternMask = c.PatternMask;

            OnPropertyChanged("ActiveDataPoints");
            OnPropertyChanged("ActiveDataPointNames");

            OnDataPointsUpdated();
            UpdateCompositePoints();
        }

        /// <summary>
        /// Writes the reading into whichever ramp is selected when the call arrives, at the given
        /// pattern index.
        /// </summary>
        protected override void SetXYZ_FromPatternIndex(int patternIndex, double X, double Y, double Z)
        {
            GetCollection((GamutColor)CurrentRunIndex).SetXYZfromPatternIndex(patternIndex, X, Y, Z);
        }

        /// <summary>
        /// Spectrum readings go through the same path, into the ramp selected at the time of the
        /// call.
        /// </summary>
        protected override void SetSpectrum_FromPatternIndex(int patternIndex, SpectrumReadData readData)
        {
            GetCollection((GamutColor)CurrentRunIndex).SetXYZfromPatternIndex(patternIndex, readData);
        }

        /// <summary>
        /// If the cursor has no point in the current ramp, this falls back to the ramp's first
        /// point and moves the cursor there as a side effect.
        /// </summary>
        public override MeasureDataPoint GetCurrentSingleMeasure()
        {
            MeasureDataPoint result = GetCollection((GamutColor)CurrentRunIndex).GetByPatternIndex(PatternCursor);

            if (result == null)
            {
                result = GetCollection((GamutColor)CurrentRunIndex).First();
                PatternCursor = result.PatternIndex;
            }

            return result;
        }

        /// <summary>
        /// Looks up by pattern index in the current ramp only; points from other runs are not
        /// searched.
        /// </summary>
        public override MeasureDataPoint GetSingleMeasure(int index)
        {
            return GetCollection((GamutColor)CurrentRunIndex).GetByPatternIndex(index);
        }

        public override string[] PropertyNames { get { return fullPropertyNames; } }

        /// <summary>
        /// Coverage against the gamut chosen in the options, computed from the six colored end
        /// points; white is fetched but not passed on.
        /// </summary>
        public double Percent_xy
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                // Returns 0 until the last point of every colored ramp has been measured, so a
                // partial run never yields a coverage figure.
                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(
                        theOptionsProvider.Options.GamutCoordinates,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        public double Percent_uv
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(theOptionsProvider.Options.GamutCoordinates,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Same test as Percent_xy, measured against the fixed Rec709/sRGB primaries.
        /// </summary>
        public double Percent709_xy
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec709_sRGB,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// The uv form against Rec709/sRGB, again 0 until all six colored end points are set.
        /// </summary>
        public double Percent709_uv
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec709_sRGB,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// xy coverage against the fixed DCI-P3 primaries.
        /// </summary>
        public double PercentP3_xy
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.DCI_P3,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// uv coverage against the fixed DCI-P3 primaries.
        /// </summary>
        public double PercentP3_uv
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.DCI_P3,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// xy coverage against the fixed Rec2020 primaries.
        /// </summary>
        public double Percent2020_xy
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec2020, theSats[1],
                        theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// uv coverage against the fixed Rec2020 primaries.
        /// </summary>
        public double Percent2020_uv
        {
            get
            {
                MeasureDataPoint[] theSats = GetFullSats();

                if (theSats[1].IsSet && theSats[2].IsSet && theSats[3].IsSet && theSats[4].IsSet && theSats[5].IsSet && theSats[6].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec2020,
                        theSats[1], theSats[2], theSats[3], theSats[4], theSats[5], theSats[6]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Takes the last point of each ramp as that color's full drive level, in the order white,
        /// red, green, blue, cyan, magenta, yellow, so index 0 is white and 1 through 6 are the
        /// colors that the Percent properties check.
        /// </summary>
        private MeasureDataPoint[] GetFullSats()
        {
            MeasureDataPoint white = WhiteMeasurementCollection.Last();
            MeasureDataPoint red = RedMeasurementCollection.Last();
            MeasureDataPoint green = GreenMeasurementCollection.Last();
            MeasureDataPoint blue = BlueMeasurementCollection.Last();
            MeasureDataPoint cyan = CyanMeasurementCollection.Last();
            MeasureDataPoint magenta = MagentaMeasurementCollection.Last();
            MeasureDataPoint yellow = YellowMeasurementCollection.Last();

            return new MeasureDataPoint[] { white, red, green, blue, cyan, magenta, yellow };
        }

        /// <summary>
        /// Disposes the seven ramps and the current filtered view before the base cleanup.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.whiteMeasurementCollection.Dispose();
            this.redMeasurementCollection.Dispose();
            this.greenMeasurementCollection.Dispose();
            this.blueMeasurementCollection.Dispose();
            this.cyanMeasurementCollection.Dispose();
            this.magentaMeasurementCollection.Dispose();
            this.yellowMeasurementCollection.Dispose();

            // The backing field is used directly, so no UI post is queued and the view is disposed
            // right away.
            if (this._FilteredPoints != null)
                this._FilteredPoints.Dispose();

            this._FilteredPoints = null;

            base.DisposeManaged();
        }
    }
}
