/*
 * Holds a gamut saturation-ramp measurement run as seven per-colour collections (white plus red,
 * green, blue, cyan, magenta, yellow) and exposes one of them at a time as the active "run". The
 * white collection goes to the base class, and Measurements is then replaced by an aggregate of
 * all seven. SetRamps is the single switching point: it rebuilds FilteredPoints, the pattern mask
 * and the active pattern indexes for the chosen colour, and measurement writes and lookups always
 * go to that colour's collection. Run navigation (next/previous/first/last, also over arrays of
 * data sets under a shared lock) steps through colour indexes from 0 up to GamutColor.Yellow.
 * Gamut coverage percentages are derived from the last point of each colour ramp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;  // For ObservableCollection
using System.Collections.Specialized;  // For INotifyCollectionChanged
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Cal.CalIO.XYZ_CalDataSet;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Multi-run data set in which each run is one colour's saturation ramp; the run index is the
    /// integer value of a GamutColor and selects the collection used for reads, writes and cursor
    /// movement.
    /// </summary>
    public class GamutSaturationRampsDataSet : XYZ_CalDataSet, IMultiRunDataSet, IFilterableDataset
    {
        /// <summary>
        /// Base property names followed by the eight coverage property names, built once in the
        /// constructor and returned by PropertyNames.
        /// </summary>
        readonly string[] fullPropertyNames;


        /// <summary>
        /// Hides the base static so reflection covers this type's public properties, including the
        /// coverage percentages declared below; served through the DataSetProps override.
        /// </summary>
        new static PropertyInfo[] _DataSetProps = typeof(GamutSaturationRampsDataSet).GetProperties();

        protected override PropertyInfo[] DataSetProps { get { return _DataSetProps; } }

        /// <summary>
        /// One collection per colour; the white one is the same object handed to the base
        /// constructor, and all seven are owned and disposed by this class.
        /// </summary>
        SaturationRampCollection whiteMeasurementCollection;
        SaturationRampCollection redMeasurementCollection;
        SaturationRampCollection greenMeasurementCollection;
        SaturationRampCollection blueMeasurementCollection;
        SaturationRampCollection cyanMeasurementCollection;
        SaturationRampCollection magentaMeasurementCollection;
        SaturationRampCollection yellowMeasurementCollection;
        public SaturationRampCollection WhiteMeasurementCollection
        {
            get
            {
                return whiteMeasurementCollection;
            }
        }
        public SaturationRampCollection RedMeasurementCollection
        {
            get
            {
                return redMeasurementCollection;
            }
        }
        public SaturationRampCollection GreenMeasurementCollection
        {
            get
            {
                return greenMeasurementCollection;
            }
        }
        public SaturationRampCollection BlueMeasurementCollection
        {
            get
            {
                return blueMeasurementCollection;
            }
        }
        public SaturationRampCollection CyanMeasurementCollection
        {
            get
            {
                return cyanMeasurementCollection;
            }
        }
        public SaturationRampCollection MagentaMeasurementCollection
        {
            get
            {
                return magentaMeasurementCollection;
            }
        }

        public SaturationRampCollection YellowMeasurementCollection
        {
            get
            {
                return yellowMeasurementCollection;
            }
        }
        /// <summary>
        /// Starts at -1 so the first SetRamps(GamutColor.White) call in the constructor sees a
        /// changed index and builds the filtered view; a cast of -1 to GamutColor falls to white in
        /// GetCollection.
        /// </summary>
        int _CurrentRunIndex = -1;
        /// <summary>
        /// Builds the white ramp for the base class, creates the six other colour ramps in the same
        /// colourspace, then switches to the white run before computing the extended property list.
        /// </summary>
        internal GamutSaturationRampsDataSet(Colorspace colorspace, IOptionsProvider options) : base(options, new SaturationRampCollection(colorspace, GamutColor.White), RunType.GamutSaturationRamps, typeof(MeasureDataPoint))
        {
            this.theOptionsProvider = options;
            // Sized from the white collection while Measurements still refers to it; SetRamps and
            // UpdateActiveDataPoints below replace this mask.
            this.patternMask = new BitArray(Measurements.Count, true);
            this.whiteMeasurementCollection = this.Measurements as SaturationRampCollection;
            this.redMeasurementCollection = new SaturationRampCollection(colorspace, GamutColor.Red);
            this.greenMeasurementCollection = new SaturationRampCollection(colorspace, GamutColor.Green);
            this.blueMeasurementCollection = new SaturationRampCollection(colorspace, GamutColor.Blue);
            this.cyanMeasurementCollection = new SaturationRampCollection(colorspace, GamutColor.Cyan);
            this.magentaMeasurementCollection = new SaturationRampCollection(colorspace, GamutColor.Magenta);
            this.yellowMeasurementCollection = new SaturationRampCollection(colorspace, GamutColor.Yellow);
            // From here on Measurements is the aggregate of all seven ramps, in the order white,
            // red, green, blue, cyan, magenta, yellow.
            Measurements = new AggregatingCollection(colorspace, this.whiteMeasurementCollection, this.redMeasurementCollection, this.greenMeasurementCollection, this.blueMeasurementCollection, this.cyanMeasurementCollection, this.magentaMeasurementCollection, this.yellowMeasurementCollection);
            // Selects the white run; because the run index is still -1 the filtered view, mask and
            // active points are rebuilt.
            SetRamps(GamutColor.White);
            var props = new List<string>();
            // Names of the coverage properties appended to the base property names so they appear
            // in PropertyNames.
            var extraprops = new[] {
                nameof(Percent_xy),
                nameof(Percent_uv),
                nameof(Percent709_xy),
                nameof(Percent709_uv),
                nameof(PercentP3_xy),
                nameof(PercentP3_uv),
                nameof(Percent2020_xy),
                nameof(Percent2020_uv),
            };
            props.AddRange(thePropertyNames);
            props.AddRange(extraprops);
            this.fullPropertyNames = props.ToArray();
            UpdateActiveDataPoints();
        }

        /// <summary>
        /// After the base handles a change, forces a rebuild of the current run's filtered view;
        /// the lock is tried for at most 50 ms and if it cannot be taken the rebuild is skipped for
        /// this change.
        /// </summary>
        protected override void myMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.myMeasurements_CollectionChanged(sender, e);
            if (Monitor.TryEnter(syncRoot, 50))
            {
                try
                {
                    // forceReset is needed because the run index has not changed, so SetRamps
                    // would otherwise do nothing.
                    SetRamps((GamutColor)this.CurrentRunIndex, true);
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Switches to the given colour's run without forcing a rebuild when that run is already
        /// selected.
        /// </summary>
        public bool SetRamps(GamutColor color)
        {
           return SetRamps(color, false);
        }

        /// <summary>
        /// Switches every data set to the same colour while all of them are locked; the instance
        /// SetRamps returns true on every path, so each data set in the array is visited.
        /// </summary>
        public static bool SetRamps(GamutColor color, GamutSaturationRampsDataSet[] data)
        {
            LockData(data);
            try
            {
                foreach (var d in data)
                {
                    if(!d.SetRamps(color))
                    {
                        return false;
                    }
                }
            }
            finally
            {
                UnlockData(data);                
            }
            return true;
        }

        /// <summary>
        /// Under syncRoot, rebuilds the run only when the colour differs from the current one or
        /// forceReset is set: a new FilteredCollection over that colour's ramp, a full mask, the
        /// new run index, then the active pattern indexes. The property-changed and cursor-moved
        /// notifications are raised after the lock is released and on every call, even when nothing
        /// was rebuilt. Returns true on every path.
        /// </summary>
        public bool SetRamps(GamutColor color, bool forceReset)
        {
            lock (syncRoot)
            {
                if (CurrentRunIndex != (int)color || forceReset)
                {
                    MeasureCollection collection = GetCollection(color);
                    FilteredPoints = new FilteredCollection(this.ColorSpace, collection);
                    // Temporary all-true mask sized to the filtered view; UpdateActiveDataPoints
                    // then replaces it with the collection's own PatternMask.
                    this.patternMask = new BitArray(FilteredPoints.Count, true);
                    // The index must be set before UpdateActiveDataPoints, which looks up the
                    // collection from CurrentRunIndex.
                    CurrentRunIndex = (int)color;
                    UpdateActiveDataPoints();
                }
            }
            OnPropertyChanged("CurrentRunIndex");
            OnCursorMoved();
            return true;
        }

        /// <summary>
        /// Maps a colour to its ramp collection; white and any value not listed, such as the
        /// initial run index -1, fall to the white collection.
        /// </summary>
        MeasureCollection GetCollection(GamutColor color)
        {
            switch (color)
            {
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
        /// Extends the base pattern name with the run: on run 0 it reads "LEVEL &lt;name&gt;
        /// &lt;colour&gt;" for bit-based stimulus units (8, 10 or 12 bit) or "&lt;name&gt;%
        /// &lt;colour&gt;" otherwise; other runs get " SATURATED &lt;colour&gt;" appended. LEVEL
        /// and SATURATED go through the localizer, while the colour is the enum name.
        /// </summary>
        internal override ISourcePattern GetCurrentPattern()
        {
            // The cast assumes the base returns an RGB_SourcePattern for this data set.
            var sourcePattern = (RGB_SourcePattern)base.GetCurrentPattern();
            if (CurrentRunIndex == 0)
            {
                if (theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit ||
                    theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit10 ||
                    theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit12)
                {
                    sourcePattern.PatternName = Localizer.LOC("LEVEL") + " " + sourcePattern.PatternName + " " + ((GamutColor)(this.CurrentRunIndex)).ToString();
                }
                else
                {
                    sourcePattern.PatternName = sourcePattern.PatternName + "% " + ((GamutColor)(this.CurrentRunIndex)).ToString();
                }
            }
            else
            {
                sourcePattern.PatternName += " " + Localizer.LOC("SATURATED") + " " + ((GamutColor)(this.CurrentRunIndex)).ToString();
            }

            return sourcePattern;
        }

        /// <summary>
        /// Filtered view over the current run's ramp, replaced by each SetRamps rebuild.
        /// </summary>
        MeasureCollection _FilteredPoints;
        public MeasureCollection FilteredPoints
        {
            get
            {
                return _FilteredPoints;
            }
            set
            {
                // The old view is kept in a local so that the posted callback disposes the
                // collection being replaced, not whatever the field holds when the callback runs.
                if (value != _FilteredPoints)
                {
                    MeasureCollection oldPoints = _FilteredPoints;
                    _FilteredPoints = value;
                    // Change notification and disposal are posted through CalUISync, and disposal
                    // comes after the notification so listeners are pointed at the new view before
                    // the old one is disposed.
                    CalUISync.Instance.DoPostAsync_((a) =>
                     {
                         OnPropertyChanged("FilteredPoints");
                         if (oldPoints != null)
                         {
                             oldPoints.Dispose();
                         }
                     });
                }
            }
        }
        /// <summary>
        /// Decodes the colour from the pattern index and switches to that run first, so that the
        /// base cursor move is checked against the right ramp's active points.
        /// </summary>
        internal override bool SetPosition(int Pos)
        {
            SaturationRampCollection.GetSaturationFromPatternIndex(Pos, theOptionsProvider.Options.IsVideoLevels, out _, out _, out var color);
            SetRamps(color);
            return base.SetPosition(Pos);
        }

        /// <summary>
        /// Advances the cursor through the current run's active pattern indexes and, at the end of
        /// a run, moves into the next colour's run. Returns false when there are no active points,
        /// when the cursor is not one of them, or when the last point of the yellow run is reached.
        /// </summary>
        internal override bool NextPattern()
        {
            lock (SyncRoot)
            {
                if(activeDataPoints == null)
                {
                    return false;
                }
                if (activeDataPoints.Contains(PatternCursor))
                {
                    // Example: with active points {10, 20, 30} and the cursor at 20, V is 1, which
                    // is below 2, so the cursor moves to 30; with the cursor at 30, V is 2 and the
                    // next run is selected instead.
                    int V = Array.IndexOf(activeDataPoints, PatternCursor);
                    if (V < (activeDataPoints.Length - 1))
                    {
                        PatternCursor = activeDataPoints[V + 1];
                        return true;
                    }
                    else
                    {
                        if (CurrentRunIndex != (int)GamutColor.Yellow)
                        {
                            // Relies on GamutColor values being consecutive run indexes ending at
                            // Yellow; SetRamps rebuilds activeDataPoints, so the cursor is then
                            // set from the new run.
                            SetRamps((GamutColor)(CurrentRunIndex + 1));
                            PatternCursor = activeDataPoints.FirstOrDefault();
                            return true;
                        }
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when the cursor sits on the pattern index that Utility.GetBitFromPercent gives for
        /// 100 % under the current bit depth and video-levels options.
        /// </summary>
        internal bool At100Percent
        {
            get
            {
                bool done = Utility.GetBitFromPercent(100.0, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels) == PatternCursor;

                return done;
                
            }
        }

        /// <summary>
        /// Moves the cursor to the 100 % pattern index only if the current mask allows that index;
        /// otherwise leaves the cursor and returns false.
        /// </summary>
        internal bool GoTo100Percent()
        {
            lock (SyncRoot)
            {
                {
                    int targetPattern = Utility.GetBitFromPercent(100.0, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels);
                    {
                        if (patternMask[targetPattern])
                        {
                            PatternCursor = targetPattern;
                            OnCursorMoved();
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies GoTo100Percent to each data set under a shared lock and stops at the first one
        /// that refuses; data sets before it have already moved, the rest are not touched.
        /// </summary>
        internal static bool GoTo100Percent(GamutSaturationRampsDataSet[] theDataSets)
    {
            bool ret = true;
            CalDataSet.LockData(theDataSets);
            try
            {
                for (int i = 0; i < theDataSets.Length; i++)
                {
                    ret = theDataSets[i].GoTo100Percent();
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            finally
            {
                CalDataSet.UnlockData(theDataSets);
            }
            return ret;
    }

        /// <summary>
        /// Reports whether the point under the cursor has been measured.
        /// </summary>
        internal override bool CurrentDataInitialized()
        {
            return this.CurrentSingleMeasure.IsSet;
        }
        /// <summary>
        /// True only when every point of all seven colour ramps has been measured; an unmeasured
        /// point in any ramp returns false.
        /// </summary>
        internal override bool AllDataInitialized()
        {
            if (whiteMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            if (redMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            if (greenMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            if (blueMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            if (cyanMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            if (magentaMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            if (yellowMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            return true;
        }

        /// <summary>
        /// Same check as AllDataInitialized but limited to the white ramp.
        /// </summary>
        internal bool IsWhiteInitalized()
        {
            if (whiteMeasurementCollection.Any(MeasureDataPoint => !MeasureDataPoint.IsSet))
                return false;
            return true;
        }
        
        #region IMultiRunDataSet
        /// <summary>
        /// The white run is the first run.
        /// </summary>
        public bool GotoFirstRun()
        {
            return SetRamps(GamutColor.White);
        }

        /// <summary>
        /// Selects the white run on each data set under a shared lock, stopping at the first one
        /// that returns false.
        /// </summary>
        internal static bool GotoFirstRun(GamutSaturationRampsDataSet[] theDataSets)
        {
            bool ret = true;
            CalDataSet.LockData(theDataSets);
            try
            {
                for (int i = 0; i < theDataSets.Length; i++)
                {
                    ret = theDataSets[i].GotoFirstRun();
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            finally
            {
                CalDataSet.UnlockData(theDataSets);
            }
            return ret;
        }

        /// <summary>
        /// Steps back one colour; at run index 0 (or below) nothing changes and false is returned.
        /// </summary>
        public bool PrevRun()
        {
            var oldRunIndex = this.CurrentRunIndex;
            if (oldRunIndex - 1 >= 0)
            {
                return SetRamps((GamutColor)(oldRunIndex - 1));
            }
            return false;
        }

        /// <summary>
        /// Runs PrevRun on each data set under a shared lock and stops at the first false, for
        /// example at a data set already on run 0; earlier data sets stay on their new run.
        /// </summary>
        internal static bool PrevRun(GamutSaturationRampsDataSet[] theDataSets)
        {
            bool ret = true;
            CalDataSet.LockData(theDataSets);
            try
            {
                for (int i = 0; i < theDataSets.Length; i++)
                {
                    ret = theDataSets[i].PrevRun();
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            finally
            {
                CalDataSet.UnlockData(theDataSets);
            }
            return ret;
        }

        /// <summary>
        /// Steps forward one colour while the result does not exceed GamutColor.Yellow; on the
        /// yellow run it returns false and nothing changes.
        /// </summary>
        public bool NextRun()
        {
            var oldRunIndex = this.CurrentRunIndex;
            if (oldRunIndex + 1 <= (int)GamutColor.Yellow)
            {
                return SetRamps((GamutColor)(oldRunIndex + 1));
            }
            return false;
        }

        /// <summary>
        /// Runs NextRun on each data set under a shared lock and stops at the first false; earlier
        /// data sets keep the run they moved to.
        /// </summary>
        internal static bool NextRun(GamutSaturationRampsDataSet[] theDataSets)
        {
            bool ret = true;
            CalDataSet.LockData(theDataSets);
            try
            {
                for (int i = 0; i < theDataSets.Length; i++)
                {
                    ret = theDataSets[i].NextRun();
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            finally
            {
                CalDataSet.UnlockData(theDataSets);
            }
            return ret;
        }
        /// <summary>
        /// The yellow run is the last run.
        /// </summary>
        public bool GotoLastRun()
        {
            return SetRamps(GamutColor.Yellow);
        }

        /// <summary>
        /// Selects the yellow run on each data set under a shared lock, stopping at the first one
        /// that returns false.
        /// </summary>
        internal static bool GotoLastRun(GamutSaturationRampsDataSet[] theDataSets)
        {
            bool ret = true;
            CalDataSet.LockData(theDataSets);
            try
            {
                for (int i = 0; i < theDataSets.Length; i++)
                {
                    ret = theDataSets[i].GotoLastRun();
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            finally
            {
                CalDataSet.UnlockData(theDataSets);
            }
            return ret;
        }
        /// <summary>
        /// Only the upper bound is checked; any index up to GamutColor.Yellow is passed to
        /// SetRamps.
        /// </summary>
        public bool GotoRun(int runIndex)
        {
            if (runIndex <= (int)GamutColor.Yellow)
            {
                return SetRamps((GamutColor)runIndex);
            }
            return false;
        }

        /// <summary>
        /// Integer value of the selected GamutColor; SetRamps is the only place in this class that
        /// assigns it.
        /// </summary>
        public int CurrentRunIndex
        {
            get
            {
                return _CurrentRunIndex;
            }
            protected set
            {
                _CurrentRunIndex = value;
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the list of active pattern indexes from the current run's ramp, snaps the
        /// cursor to the first of them if it is not in the list, takes the ramp's own pattern mask,
        /// and raises the change notifications. Example: switching from a run whose cursor is on
        /// index 30 to a ramp whose indexes are {5, 15, 25} moves the cursor to 5.
        /// </summary>
        internal override void UpdateActiveDataPoints()
        {
            MeasureCollection collection = GetCollection((GamutColor)CurrentRunIndex);
            activeDataPoints = collection.Select(MeasureDataPoint => MeasureDataPoint.PatternIndex).ToArray();
            if (!activeDataPoints.Contains(PatternCursor))
            {
                PatternCursor = activeDataPoints[0];
            }
            // Replaces the all-true mask that SetRamps created, so masking follows the
            // collection's settings.
            patternMask = collection.PatternMask;
            OnPropertyChanged("ActiveDataPoints");
            OnPropertyChanged("ActiveDataPointNames");
            OnDataPointsUpdated();
        }
        /// <summary>
        /// Measured XYZ values go into the currently selected colour's ramp, so the run has to be
        /// switched to the right colour before a reading is stored.
        /// </summary>
        protected override void SetXYZ_FromPatternIndex(int patternIndex, double X, double Y, double Z)
        {
            MeasureCollection collection = GetCollection((GamutColor)CurrentRunIndex);
            collection.SetXYZfromPatternIndex(patternIndex, X, Y, Z);
        }
        /// <summary>
        /// Spectral readings are routed to the current run's ramp in the same way as XYZ readings.
        /// </summary>
        protected override void SetSpectrum_FromPatternIndex(int patternIndex, SpectrumReadData readData)
        {
            MeasureCollection collection = GetCollection((GamutColor)CurrentRunIndex);
            collection.SetXYZfromPatternIndex(patternIndex, readData);
        }

        /// <summary>
        /// Looks up the point by pattern index in the current run only; points in other colours'
        /// ramps are not found here.
        /// </summary>
        public override MeasureDataPoint GetSingleMeasure(int index)
        {
            MeasureCollection collection = GetCollection((GamutColor)CurrentRunIndex);
            return collection.GetByPatternIndex(index);
        }

        #region Extra Properties
        /// <summary>
        /// Returns the base names extended with the eight coverage properties built in the
        /// constructor.
        /// </summary>
        public override string[] PropertyNames
        {
            get
            {
                return fullPropertyNames;
            }
        }

        /// <summary>
        /// Gamut coverage in xy against the primaries chosen in the options. It is computed only
        /// when the last (full-saturation) point of all six non-white ramps is measured; otherwise
        /// it returns 0.0, which callers cannot tell apart from a true zero. The white point is not
        /// part of the check or of the call.
        /// </summary>
        public double Percent_xy
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(this.theOptionsProvider.Options.GamutCoordinates,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Same as Percent_xy but computed in uv, against the primaries chosen in the options.
        /// </summary>
        public double Percent_uv
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(this.theOptionsProvider.Options.GamutCoordinates,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Coverage in xy against the fixed Rec. 709 / sRGB primaries, independent of the options;
        /// 0.0 until all six full-saturation points are measured.
        /// </summary>
        public double Percent709_xy
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec709_sRGB,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Coverage in uv against the fixed Rec. 709 / sRGB primaries; 0.0 until all six
        /// full-saturation points are measured.
        /// </summary>
        public double Percent709_uv
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec709_sRGB,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Coverage in xy against the fixed DCI-P3 primaries; 0.0 until all six full-saturation
        /// points are measured.
        /// </summary>
        public double PercentP3_xy
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.DCI_P3,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Coverage in uv against the fixed DCI-P3 primaries; 0.0 until all six full-saturation
        /// points are measured.
        /// </summary>
        public double PercentP3_uv
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.DCI_P3,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Coverage in xy against the fixed Rec. 2020 primaries; 0.0 until all six full-saturation
        /// points are measured.
        /// </summary>
        public double Percent2020_xy
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec2020,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);

                }
                return 0.0;
            }
        }
        /// <summary>
        /// Coverage in uv against the fixed Rec. 2020 primaries; 0.0 until all six full-saturation
        /// points are measured.
        /// </summary>
        public double Percent2020_uv
        {
            get
            {
                var l = GetFullSats();
                if (l[(int)GamutColor.Red].IsSet && l[(int)GamutColor.Green].IsSet && l[(int)GamutColor.Blue].IsSet &&
                    l[(int)GamutColor.Cyan].IsSet && l[(int)GamutColor.Magenta].IsSet && l[(int)GamutColor.Yellow].IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec2020,
                        l[(int)GamutColor.Red], l[(int)GamutColor.Green], l[(int)GamutColor.Blue],
                        l[(int)GamutColor.Cyan], l[(int)GamutColor.Magenta], l[(int)GamutColor.Yellow]);

                }
                return 0.0;
            }
        }

        /// <summary>
        /// Takes the last point of each ramp as its full-saturation step. The array order (white,
        /// red, green, blue, cyan, magenta, yellow) is indexed with (int)GamutColor by the coverage
        /// properties, so it must match the enum values. Enumerable.Last throws if a ramp is empty.
        /// </summary>
        private MeasureDataPoint[] GetFullSats()
        {
            var wht = WhiteMeasurementCollection.Last();
            var red = RedMeasurementCollection.Last();
            var grn = GreenMeasurementCollection.Last();
            var blu = BlueMeasurementCollection.Last();
            var cyn = CyanMeasurementCollection.Last();
            var mag = MagentaMeasurementCollection.Last();
            var ylw = YellowMeasurementCollection.Last();
            return new[] { wht, red, grn, blu, cyn, mag, ylw };



        }

        #endregion
        /// <summary>
        /// Disposes the seven owned ramps and the current filtered view, and clears the field so
        /// the view is not disposed twice, before the base class releases its own resources.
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
            if (this._FilteredPoints != null)
            {
                this._FilteredPoints.Dispose();
            }
            this._FilteredPoints = null;
            base.DisposeManaged();
        }
    }
}
