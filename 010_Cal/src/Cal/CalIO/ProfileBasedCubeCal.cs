/*
 * Runs a measurement-driven 3D LUT calibration as a step machine. It first reads gray, primary,
 * secondary and cube-edge ramps. Next it repeatedly builds a grayscale-only virtual LUT from the
 * data so far and reads the gray codes that LUT asks for, then reads the cube of chroma ramp
 * levels and a denser grid with midpoints. After that, each round predicts XYZ for a batch by
 * natural-neighbour interpolation over every profiled point, reads the batch, and scores
 * prediction against reading by delta E. Each point over the threshold is split into midpoint
 * neighbours along the red, green and blue axes, within the point or time budget. IsInitialized
 * must run before the first SetMeasuredState because it records the original ramps that targeting
 * depends on; after that, each SetMeasuredState stores new readings and schedules the next batch,
 * and GetCurrentIOCommand issues one LUT reset and, once a batch is empty, the final virtual cube
 * command.
 */
using CalAppPlatform;
using CalBinding;

using MathNet.Numerics.Interpolation;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Carries the whole state of one profiling run between calls: the step machine, the measured
    /// and predicted point sets, the budgets in dlcParams and the drift and interpolation timers
    /// all persist across batches, so each call builds on what earlier batches left in these
    /// fields.
    /// </summary>
    public class ProfileBasedCubeCal : DisplayCommand, IVirtualCubeCalibrateCommand, ITimedCommand, IProfileBasedCal, IFixedReadCommand
    {
        /// <summary>
        /// Steps advance at most once per UpdateReadSteps call; CalibrateWhiteRamp and DLC can each
        /// repeat for several batches before moving on, and Complete is the terminal step.
        /// </summary>
        enum ProfilingStep
        { 
            ReadRamps,
            CalibrateWhiteRamp,
            ReadInnerCube,
            FirstDLC,
            DLC,
            Complete

        }
        /// <summary>
        /// Measurement store taken from the calibration parameters; SetMeasuredState, the profile
        /// builders and the dE scoring all read measured values from it by colorspace index or
        /// packed code.
        /// </summary>
        protected readonly CubeDataSet CubeData;
        /// <summary>
        /// One record per Time-mode budget estimate, holding the inputs that estimate used.
        /// </summary>
        private List<GenerationCalculations> timeCalcs = new List<GenerationCalculations>();
        /// <summary>
        /// Predicted XYZ for the points of the batch currently being read, keyed by colorspace
        /// index; it is filled before the batch is measured and scored against the real readings on
        /// the next DLC pass, so nothing may replace it between those two calls.
        /// </summary>
        private Dictionary<ulong, XYZ> NextRoundPrediction = new Dictionary<ulong, XYZ>();
        /// <summary>
        /// Every node the interpolator uses as a known sample, keyed by colorspace index: measured
        /// points added by SetMeasuredState plus the BuildSimpleBlackBottomCube nodes added on the
        /// first pass. Membership here also decides which points GeneratePredictions and the
        /// white-ramp pass treat as already known.
        /// </summary>
        private Dictionary<ulong, INN_Node> ProfiledPoints = new Dictionary<ulong, INN_Node>();
        protected CalDisplay display;
        /// <summary>
        /// Budget and bookkeeping for the refinement rounds: point and time limits, dE threshold
        /// and formula, base and used point counts, the per-generation PointsFound list and the
        /// GenerationTracker of DLC nodes keyed by colorspace index.
        /// </summary>
        private ProfileDLC_Parameters dlcParams;
        private ProfileDLC_TerminationTypes calType;
        private CubeCalibrationParameters CalibrationParameters;

        /// <summary>
        /// Set once a computed batch is empty; GetCurrentIOCommand then returns the final LUT
        /// command.
        /// </summary>
        protected bool AllComplete { get; private set; }
        public TimeSpan TimeRemaining { get; private set; } = TimeSpan.Zero;

        /// <summary>
        /// True only until the first SetMeasuredState finishes; gates the one-time targeting setup
        /// and the black-bottom seeding.
        /// </summary>
        bool firstPass = true;
        private ProfilingStep CurrentStep = ProfilingStep.ReadRamps;
        private IOptions OptionInfo;
        /// <summary>
        /// Targeting built from the measured profile; set on the first SetMeasuredState, rebuilt at
        /// FirstDLC and in SetInterpolatedData, and used to place nodes and score dE.
        /// </summary>
        TargetingInfo _TargetingInfo;
        /// <summary>
        /// Run stopwatch started with the first batch; drives TimeRemaining and the Time-mode
        /// estimate.
        /// </summary>
        Stopwatch commandTimer = new Stopwatch();
        /// <summary>
        /// Reads drift reference matrices: started on the first read request after the LUT reset,
        /// read again and stopped when the refinement rounds find nothing more, and applied through
        /// CookData to profile data before LUT builds.
        /// </summary>
        private DriftMatrixTracker DriftTracker;

        /// <summary>
        /// Estimated reads left, recomputed at the end of every UpdateReadSteps call.
        /// </summary>
        public int ReadsRemaing { get; set; } = 0;
        /// <summary>
        /// Packed 32-bit RGB codes of the current batch, replaced as a whole by UpdateReadSteps and
        /// handed out reordered by CurrentReadPositions.
        /// </summary>
        int[] _CurrentReadPositions = new int[] { };
        /// <summary>
        /// Starts true so the first GetCurrentIOCommand issues one Reset_3D_LUT; drift tracking in
        /// CurrentReadPositions waits until this has been cleared.
        /// </summary>
        bool needsReset = true;
        /// <summary>
        /// Counts CalibrateWhiteRamp passes so that step gives up after six batches.
        /// </summary>
        int CalibrateWhiteRampCount = 0;
        /// <summary>
        /// Guards the single UpdateReadSteps run that IsInitialized performs to build the first
        /// batch.
        /// </summary>
        bool _IsInitialized = false;
        /// <summary>
        /// File the profile log is written to each time a LUT is built from the readings.
        /// </summary>
        public string ProfilePath { get; private set; }

        /// <summary>
        /// limitValue is read according to calType: minutes for Time, a dE threshold for Threshold,
        /// and a point count for Points and Min. Fractional minutes or points are truncated by the
        /// int casts, while TimeRemaining keeps the fraction; any other termination type throws.
        /// </summary>
        public ProfileBasedCubeCal(ProfileDLC_TerminationTypes calType, double limitValue, string profilePath, GamutDataSet gamutData, CubeCalibrationParameters legacyInfo)
        {
            this.CalibrationParameters = legacyInfo;
            this.DriftTracker = new DriftMatrixTracker(PauseHandle, IsPausedHandle, gamutData);

            this.CubeData = this.CalibrationParameters.CubeData;
            this.OptionInfo = this.CalibrationParameters.OptionInfo;
            this.display = legacyInfo.Display;
            this.ProfilePath = profilePath;
            this.dlcParams = new ProfileDLC_Parameters();
            this.calType = calType;

            // The settings default applies to every type except Threshold, which overwrites it in
            // the switch below; this value decides which predicted points become refinement
            // centres.
            this.dlcParams.dE_Threshold = Cal.CalIO.Properties.Settings.Default.IRP_DE_Threshhold;

            switch (calType)
            {
                case ProfileDLC_TerminationTypes.Time:
                    this.dlcParams.MaxMinutes = (int)limitValue;
                    this.BlockingType = BlockingStatusTypes.TimeBasedMessage;
                    this.TimeRemaining = TimeSpan.FromMinutes(limitValue);
                    break;

                // Threshold runs end on quality, but TotalPoints is still set to a fixed 12000 as
                // the point budget for this mode.
                case ProfileDLC_TerminationTypes.Threshold:
                    this.dlcParams.dE_Threshold = limitValue;
                    this.dlcParams.TotalPoints = 12000;
                    break;

                case ProfileDLC_TerminationTypes.Points:
                    this.dlcParams.TotalPoints = (int)limitValue;
                    this.BlockingType = BlockingStatusTypes.ReadBasedMessage;

                    break;

                // Min shares the Points budget; the difference shows up in UpdateReadSteps, where
                // Min skips predictions so the run ends after the pre-DLC grid.
                case ProfileDLC_TerminationTypes.Min:
                    this.dlcParams.TotalPoints = (int)limitValue;
                    this.BlockingType = BlockingStatusTypes.ReadBasedMessage;

                    break;

                default: throw new Exception("unsupported profile type");
            }
            this.ReadsBlack = true;
            this.ReadsWhite = true;
        }

        /// <summary>
        /// Called with each batch's results: turns every newly set measurement into a known node,
        /// then schedules the next batch. On the first call it also builds targeting info, which
        /// needs originalChromaRamp, so IsInitialized must already have run the ReadRamps step.
        /// </summary>
        public override void SetMeasuredState(CalDisplay display)
        {
            if (firstPass)
            {
                this._TargetingInfo = this.GetTargetingInfo();
            }

            foreach (var item in this.CubeData.Measurements)
            {
                // Only set measurements whose index is not yet known are added, so a point already
                // in ProfiledPoints keeps its first node even if CubeData later holds a newer
                // reading for it.
                if (item.IsSet && !ProfiledPoints.ContainsKey(item.ColorspaceIndex))
                {
                    // Nodes are placed by their signal indexes and carry the measured XYZ, looked
                    // up via signal.
                    var node = new SignalBasedNode((short)item.RedIndex, (short)item.GreenIndex, (short)item.BlueIndex, this._TargetingInfo);
                    node.SetValues(item.X, item.Y, item.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);
                    this.ProfiledPoints.Add(item.ColorspaceIndex, node);
                }
            }

            if (firstPass)
            {
                // BuildSimpleBlackBottomCube nodes are added once, and only where no measurement
                // already sits at that index, so real readings take precedence over them.
                foreach (var item in ProfilesUtilities.BuildSimpleBlackBottomCube(this._TargetingInfo))
                {
                    if (!ProfiledPoints.ContainsKey(item.SignalIndex))
                    {
                        this.ProfiledPoints.Add(item.SignalIndex, item);
                    }
                }
            }

            // firstPass is cleared only after UpdateReadSteps, so the step logic runs with the
            // first-pass targeting info already in place.
            UpdateReadSteps();
            firstPass = false;
        }

        public override DisplayCommandTypes DisplayCommandType
        {
            get
            {
                return DisplayCommandTypes.FullCubeCal;
            }
        }

        internal override RunType RunType
        {
            get { return RunType.Cube; }
        }

        /// <summary>
        /// Returns the current batch in a new order; the stored batch array itself is not changed,
        /// so repeated calls return the same codes.
        /// </summary>
        internal override int[] CurrentReadPositions()
        {
            // Drift tracking starts lazily: only once the LUT reset has been issued and no matrix
            // set exists yet is a reference set read and the timers started, which happens on the
            // first read request after the reset.
            if (DriftTracker.MatrixSets.Count == 0 && !needsReset)
            {
                this.DriftTracker.ReadMatrixSet();
                this.DriftTracker.StartTimers();
            }
            // RandomizeHiLow supplies a permutation of positions and each output slot takes the
            // code at the matching index; for example, codes [A,B,C] with indexes [2,0,1] give
            // [C,A,B].
            var indexes = Utility.RandomizeHiLow(this._CurrentReadPositions.ToList());
            int[] values = new int[this._CurrentReadPositions.Count()];
            for (int i = 0; i < _CurrentReadPositions.Count(); i++)
            {
                values[i] = _CurrentReadPositions[indexes[i]];
            }

            return values.ToArray();
        }

        /// <summary>
        /// Advances the step machine by one batch: picks the next colorspace indexes for
        /// CurrentStep, updates budgets and status text, then converts them to packed codes in
        /// _CurrentReadPositions. An empty result marks the run complete. Called once from
        /// IsInitialized and then once per SetMeasuredState, so each call assumes the previous
        /// batch has been measured.
        /// </summary>
        private void UpdateReadSteps()
        {
            List<ulong> colorspaceIndex = new List<ulong>();
            switch (this.CurrentStep)
            {
                // First batch: starts the run timer and records the original ramps before anything
                // else reads them.
                case ProfilingStep.ReadRamps:
                    this.commandTimer.Start();
                    colorspaceIndex = GenerateFirstPass();
                    // BasePoints counts points read outside the refinement rounds; refinement
                    // batches are added to UsedDLC_Points instead.
                    this.dlcParams.BasePoints += colorspaceIndex.Count;
                    CurrentStep = ProfilingStep.CalibrateWhiteRamp;
                    AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  ReamRamps -> CalibrateWhiteRamp.  colorspaceIndex.Count == {colorspaceIndex.Count}");

                    if (calType == ProfileDLC_TerminationTypes.Threshold)
                    {
                        this.StatusMessage = Localizer.LOC("iRP_Profiling_Shell_Threshold");
                    }
                    else if (calType == ProfileDLC_TerminationTypes.Points || calType == ProfileDLC_TerminationTypes.Min)
                    {
                        this.StatusMessage = Localizer.LOC("iRP_Profiling_Shell_Points");
                    }
                    else if (calType == ProfileDLC_TerminationTypes.Time)
                    {
                        this.StatusMessage = Localizer.LOC("iRP_Profiling_Shell");
                    }

                    break;

                case ProfilingStep.CalibrateWhiteRamp:
                    // The hardware ramp from the display's native 8-bit data points, bounded by
                    // the original luminance ramp, decides which gray levels are corrected; points
                    // already profiled are left out.
                    colorspaceIndex = GetWhiteInterpolated(this.ProfiledPoints, this.display.NativeCubeDataPoints.DataPoint_8Bit_BitArray.GetActiveBitIndexesAsShorts(), this.originalLuminanceRamp, CubeData, _TargetingInfo);
                    var codes = String.Join(",", colorspaceIndex);
                    this.dlcParams.BasePoints += colorspaceIndex.Count;
                    // The counter reaches 7 on the seventh pass, where the list is cleared, so at
                    // most six white-ramp batches are read.
                    this.CalibrateWhiteRampCount++;
                    // abort the whiteRamp path
                    if (this.CalibrateWhiteRampCount > 6)
                    {
                        colorspaceIndex = new List<ulong>();
                    }
                    // An empty list, from convergence or from the cap, moves straight to FirstDLC
                    // and reads the unmeasured inner-cube points in this same batch.
                    if (colorspaceIndex.Count == 0)
                    {
                        this.CurrentStep = ProfilingStep.FirstDLC;
                        AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  CalibrateWhiteRamp --> FirstDLC.  colorspaceIndex.Count == {colorspaceIndex.Count}");
                        colorspaceIndex = GetInnerCube();
                        this.dlcParams.BasePoints += colorspaceIndex.Count;
                    }
                    else
                    {
                        AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  CalibrateWhiteRamp --> CalibrateWhiteRamp.  colorspaceIndex.Count == {colorspaceIndex.Count}");
                    }

                    break;

                case ProfilingStep.FirstDLC:

                    // Targeting is rebuilt here so the predictions below use a profile that
                    // includes the ramp, white and inner-cube readings.
                    this._TargetingInfo = this.GetTargetingInfo();
                    // Every pre-DLC point is registered in GenerationTracker as an original node,
                    // which GetNextDLC_Set needs when it stores dE by key.
                    colorspaceIndex = GetPreDLCPoints();
                    dlcParams.BasePoints += colorspaceIndex.Count;

                    // Min skips prediction, so NextRoundPrediction stays empty, the next DLC pass
                    // finds no refinement centres and the run completes after this batch.
                    if (this.calType != ProfileDLC_TerminationTypes.Min)
                        this.NextRoundPrediction = this.GeneratePredictions(colorspaceIndex);

                    this.CurrentStep = ProfilingStep.DLC;
                    CalAppPlatform.AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  FirstDLC --> DLC.  colorspaceIndex.Count == {colorspaceIndex.Count}");

                    if (this.calType == ProfileDLC_TerminationTypes.Time)
                    {
                        StatusMessage = Localizer.LOC("iRP_Profiling_Pass");
                    }
                    else if (this.calType == ProfileDLC_TerminationTypes.Min || this.calType == ProfileDLC_TerminationTypes.Points)
                    {
                        StatusMessage = Localizer.LOC("iRP_Profiling_Pass_Points");
                    }
                    else if (this.calType == ProfileDLC_TerminationTypes.Threshold)
                    {
                        // The placeholder gets the number of predicted points, which are the
                        // distinct unprofiled points of this batch.
                        StatusMessage = Localizer.LOC("iRP_Profiling_Pass_Threshold").Replace("{0}", this.NextRoundPrediction.Count.ToString());
                    }

                    break;

                case ProfilingStep.DLC:


                    // Time mode re-estimates the point budget before choosing the batch, from read
                    // speed and interpolation time so far.
                    if (this.calType == ProfileDLC_TerminationTypes.Time)
                    {
                        UpdateRemainingPoints();
                    }

                    // Scores the predictions for the batch just measured and derives the next
                    // batch from points whose dE exceeds the threshold.
                    colorspaceIndex = GetNextDLC_Set(this.ProfiledPoints, NextRoundPrediction, CubeData, dlcParams, _TargetingInfo);
                    dlcParams.UsedDLC_Points += colorspaceIndex.Count;

                    // Predictions for the new batch are made before it is read; the next DLC pass
                    // compares them with the readings.
                    NextRoundPrediction = GeneratePredictions(colorspaceIndex);
                    this.CurrentStep = ProfilingStep.DLC;
                    CalAppPlatform.AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  DLC --> DLC.  colorspaceIndex.Count == {colorspaceIndex.Count}");

                    // With no new points the refinement is over; the closing drift matrix read
                    // happens now, and the empty batch also sets AllComplete below.
                    if (colorspaceIndex.Count == 0)
                    {
                        this.DriftTracker.ReadMatrixSet();
                        this.DriftTracker.StopTimers();
                        this.CurrentStep = ProfilingStep.Complete;
                        CalAppPlatform.AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  DLC --> Complete.  colorspaceIndex.Count == {colorspaceIndex.Count}");
                    }

                    if (this.calType == ProfileDLC_TerminationTypes.Time)
                    {
                        StatusMessage = Localizer.LOC("iRP_Profiling_Pass");
                    }
                    else if (this.calType == ProfileDLC_TerminationTypes.Min || this.calType == ProfileDLC_TerminationTypes.Points)
                    {
                        StatusMessage = Localizer.LOC("iRP_Profiling_Pass_Points");
                    }
                    else if (this.calType == ProfileDLC_TerminationTypes.Threshold)
                    {
                        StatusMessage = Localizer.LOC("iRP_Profiling_Pass_Threshold").Replace("{0}", this.NextRoundPrediction.Count.ToString());
                    }

                    break;
                case ProfilingStep.Complete:
                    // never gets here as we read the final matrix earlier so we get the TimeStamp - StopTime.
                    colorspaceIndex = new List<ulong>();
                    AppLogger.LogMessage(LoggingCategory.Debug, $"UpdateReadSteps.  Complete.  colorspaceIndex.Count == {colorspaceIndex.Count}");
                    this.DriftTracker.StopTimers();
                    break;
                default:
                    break;
            }

            // Example: TotalPoints 1000, TotalPointsRead 400 and a new batch of 50 give 650.
            ReadsRemaing = dlcParams.TotalPoints - (dlcParams.TotalPointsRead) + colorspaceIndex.Count;
            // Counts down from MaxMinutes using the run stopwatch started in ReadRamps.
            TimeRemaining = TimeSpan.FromMinutes(this.dlcParams.MaxMinutes) - commandTimer.Elapsed;

            (this.OptionInfo.SelectedCubeController as LuminanceRampCubeDescription).AddDynamicPoints(colorspaceIndex);

            // Each colorspace index is decoded to its channels and repacked as the 32-bit code
            // used for _CurrentReadPositions and for CubeData lookups.
            int[] values = new int[colorspaceIndex.Count];
            for (int i = 0; i < colorspaceIndex.Count; i++)
            {
                Colorspace.DecodeIndexRGB(colorspaceIndex[i], out ushort r, out ushort g, out ushort b);
                values[i] = CubeCollection.PackTo32Bit(r, g, b);
            }

            // An empty batch is the only completion signal; it also switches GetCurrentIOCommand
            // to the final LUT.
            if (values.Length == 0)
            {
                this.AllComplete = true;
            }

            // When black is neither measured nor adjusted and a nonzero black target is set, the
            // black patch is left out of the batch, which is also deduplicated in the same step.
            if (!OptionInfo.UseMeasuredBlack && !this.OptionInfo.AdjustBlackToTarget && OptionInfo.BlackLevelTarget != 0)
            {
                List<int> lvalues = values.Distinct().ToList();
                // The black code uses the configured black level on all three channels.
                int blackCode = CubeCollection.PackTo32Bit((ushort)OptionInfo.BlackLevel, (ushort)OptionInfo.BlackLevel, (ushort)OptionInfo.BlackLevel);
                if (lvalues.Contains(blackCode))
                {
                    lvalues.Remove(blackCode);
                }
                values = lvalues.ToArray();
            }
            var distinctCubeCodes = CubeData.Measurements.Select(points => points.PatternIndex).Distinct().ToList();
            distinctCubeCodes.Sort();
            this._CurrentReadPositions = values;
        }

        /// <summary>
        /// Time mode only: estimates how many more points fit in the remaining minutes and rewrites
        /// TotalPoints. Example: 600000 ms elapsed with 60000 ms spent interpolating and 540 reads
        /// gives 1000 ms per read; with 3 interpolations done 5 remain, and a last interpolation of
        /// 20000 ms reserves 100000 ms; a 30-minute limit leaves 1200000 ms, so (1200000 - 100000)
        /// / 1000 = 1100, minus a 17-entry ramp and 1 gives 1082 points.
        /// </summary>
        private void UpdateRemainingPoints()
        { 
            // estimate for points remaining given remaining time and speed of reads
            if (calType == ProfileDLC_TerminationTypes.Time)
            {
                // Assumed total number of prediction passes; at least one pass is reserved even
                // once this count is reached.
                int expectedInterps = 8;
                long currentTimeMS = commandTimer.ElapsedMilliseconds;
                long interpedMS = this.TotalInterpolateTimer.ElapsedMilliseconds;
                int pointsUsed = (int)Meter_IO_Agent.ReadsInfo.ReadCount;
                // Per-read time excludes interpolation time, because the run stopwatch keeps
                // running through both.
                double averageRead = (currentTimeMS - interpedMS) / (double)pointsUsed;

                int interpRemaining = Math.Max(1, expectedInterps - interpolationCount);
                long interpTimeRemaining = LastInterpolateTimer.ElapsedMilliseconds * interpRemaining;

                long remainingTimeMs = dlcParams.MaxMinutes * 60 * 1000 - currentTimeMS;


                double currentPoints = Math.Max(0, (remainingTimeMs - interpTimeRemaining) / (averageRead))  - originalLuminanceRamp.Length - 1; 
                // The new budget is reads done plus the estimate, with the fraction truncated.
                dlcParams.TotalPoints = dlcParams.TotalPointsRead + (int)currentPoints;

                // LastInterpTime is stored in whole minutes, while InterpTimeRemaining stays in
                // milliseconds.
                timeCalcs.Add(new GenerationCalculations()
                {
                    MinutesRemaining = remainingTimeMs / (60 * 1000),
                    MaxPoints = dlcParams.TotalPoints,
                    PointsUsed = pointsUsed,
                    ReadsPerSecond = averageRead / 1000,
                    InterpTimeRemaining = interpTimeRemaining,
                    LastInterpTime = LastInterpolateTimer.ElapsedMilliseconds /(60 * 1000),
                    InterpsRemaining = Math.Max(1, expectedInterps - interpolationCount)
                });


            }
        }

        /// <summary>
        /// Builds targeting from a display characterization of everything measured so far; it
        /// dereferences originalChromaRamp, so it cannot run before GenerateFirstPass.
        /// </summary>
        private TargetingInfo GetTargetingInfo()
        {
            return new TargetingInfo(new DisplayCharacterization(GetProfileDataForDataSet(this.CubeData, this.OptionInfo, this.originalChromaRamp), this.OptionInfo.Is8Bit, this.OptionInfo.IsVideoLevels), this.OptionInfo.Is8Bit, this.OptionInfo.IsVideoLevels, this.OptionInfo);
        }

        /// <summary>
        /// The first read builds the initial ramp batch; later reads only report true.
        /// </summary>
        internal override bool IsInitialized
        {
            get
            {
                if (!_IsInitialized)
                {
                    UpdateReadSteps();
                    _IsInitialized = true;
                }
                return this._IsInitialized;
            }
        }

        /// <summary>
        /// Turns true as soon as GetCurrentIOCommand hands out the final LUT command, not when that
        /// command has run.
        /// </summary>
        public override bool Completed
        {
            get
            {
                if (this.WrittenFinalLUT)
                {
                    return true;
                }
                return this.WrittenFinalLUT;
            }
        }

        public override bool CompletedSuccessfully
        {
            get
            {
                return this.Completed;
            }
        }

        bool WrittenFinalLUT = false;

        /// <summary>
        /// Priority order: the final LUT once complete, otherwise a single LUT reset, otherwise no
        /// operation while reads continue; every call after completion returns a new final command.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            if (AllComplete)
            {
                this.WrittenFinalLUT = true;
                return new VirutalSetCubeIOCommand(this, true, CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts(), CubeData.ChromaRamps.GetActiveBitIndexesAsShorts(),false, false);
            }

            if (needsReset)
            {
                needsReset = false;
                return new Reset_3D_LUT();
            }

            return new NoOperationCommand();
        }

        /// <summary>
        /// Ramps as first captured by GenerateFirstPass and null until then; targeting, black
        /// guessing and the grid builders all dereference them.
        /// </summary>
        ushort[] originalChromaRamp = null;
        ushort[] originalLuminanceRamp = null;

        private List<ulong> GenerateFirstPass()
        {
            originalChromaRamp = CubeData.ChromaRamps.GetActiveBitIndexesAsShorts();
            originalLuminanceRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();

            // Black stays in the ramps only when it will be measured or adjusted to target.
            return GenerateInitialRamps(originalLuminanceRamp, this.OptionInfo.UseMeasuredBlack || this.OptionInfo.AdjustBlackToTarget);
        }

        /// <summary>
        /// Full cube of chroma ramp levels minus points already measured, checked through the
        /// packed-code lookup in CubeData.
        /// </summary>
        private List<ulong> GetInnerCube()
        {
            bool includeBlack = OptionInfo.UseMeasuredBlack || this.OptionInfo.AdjustBlackToTarget;
            List<ulong> indexes = GenerateInnerCube(originalLuminanceRamp, originalChromaRamp, includeBlack);
            List<ulong> remove = new List<ulong>();

            foreach (var item in indexes)
            {
                Colorspace.DecodeIndexRGB(item, out ushort r, out ushort g, out ushort b);
                int codevalue = CubeCollection.PackTo32Bit(r, g, b);
                // Null or unset readings both count as unmeasured, so those points stay in the
                // batch.
                CubeData.TryGetSingleMeasure(codevalue, out MeasureDataPoint points);
                if (points != null && points.IsSet)
                {
                    remove.Add(item);
                }
            }

            foreach (var item in remove)
            {
                indexes.Remove(item);
            }

            return indexes;
        }

        /// <summary>
        /// Cartesian cube over the chroma levels: n levels give n³ colours, for example 5 levels
        /// give 125. The gray at the lowest luminance ramp level is dropped unless
        /// includeBlackMeasurement is set; rampIndexes supplies only that minimum.
        /// </summary>
        public static List<ulong> GenerateInnerCube(ushort[] rampIndexes, ushort[] chromaIndexes, bool includeBlackMeasurement)
        {
            ushort max = rampIndexes.Max();
            ushort min = rampIndexes.Min();

            var listValues = new List<ulong>();
            foreach (var v1 in chromaIndexes)
            {
                foreach (var v2 in chromaIndexes)
                {
                    foreach (var v3 in chromaIndexes)
                    {
                        listValues.Add(Colorspace.EncodeRGB_Index(v1, v2, v3));
                    }
                }
            }
            var distinctCubeCodes = listValues.Distinct().ToList();

            if (!includeBlackMeasurement)
            {
                ulong bottom = Colorspace.EncodeRGB_Index(min, min, min);
                if (distinctCubeCodes.Contains(bottom))
                {
                    distinctCubeCodes.Remove(bottom);
                }
            }
            return distinctCubeCodes;
        }

        /// <summary>
        /// Traces the gray axis, the primary and secondary axes out of the minimum, and the cube
        /// edges that run through the maximum, each sampled at every ramp level. With ramp
        /// {0,128,255} the 48 generated triples collapse to 24 distinct colours, or 23 once black
        /// is dropped.
        /// </summary>
        public static List<ulong> GenerateInitialRamps(ushort[] rampIndexes, bool includeBlackMeasurement)
        {
            ushort max = rampIndexes.Max();
            ushort min = rampIndexes.Min();

            var listValues = new List<ulong>();
            foreach (var item in rampIndexes)
            {
                listValues.Add(Colorspace.EncodeRGB_Index(item, item, item));
                listValues.Add(Colorspace.EncodeRGB_Index(item, min, min));
                listValues.Add(Colorspace.EncodeRGB_Index(min, item, min));
                listValues.Add(Colorspace.EncodeRGB_Index(min, min, item));
                listValues.Add(Colorspace.EncodeRGB_Index(min, item, item));
                listValues.Add(Colorspace.EncodeRGB_Index(item, min, item));
                listValues.Add(Colorspace.EncodeRGB_Index(item, item, min));
            }
            foreach (var item in rampIndexes)
            {
                listValues.Add(Colorspace.EncodeRGB_Index(max, item, min));
                listValues.Add(Colorspace.EncodeRGB_Index(item, max, min));
                listValues.Add(Colorspace.EncodeRGB_Index(min, max, item));
                listValues.Add(Colorspace.EncodeRGB_Index(min, item, max));
                listValues.Add(Colorspace.EncodeRGB_Index(item, min, max));
                listValues.Add(Colorspace.EncodeRGB_Index(max, min, item));

                listValues.Add(Colorspace.EncodeRGB_Index(item, max, max));
                listValues.Add(Colorspace.EncodeRGB_Index(max, item, max));
                listValues.Add(Colorspace.EncodeRGB_Index(max, max, item));
            }

            var distinctCubeCodes = listValues.Distinct().ToList();

            if (!includeBlackMeasurement)
            {
                ulong bottom = Colorspace.EncodeRGB_Index(min, min, min);
                if (distinctCubeCodes.Contains(bottom))
                {
                    distinctCubeCodes.Remove(bottom);
                }
            }

            return distinctCubeCodes;
        }

        /// <summary>
        /// Doubles the chroma grid by inserting a rounded midpoint between neighbouring levels, so
        /// n levels become 2n-1 per axis; {0,64,128} becomes {0,32,64,96,128}, giving 125 colours.
        /// Doubled-density gray levels from the luminance ramp are added, and only unmeasured
        /// points are kept.
        /// </summary>
        private List<ulong> GetPreDLCPoints()
        {
            var activePoints = originalChromaRamp;
            var points = new List<ushort>();
            points.Add(activePoints[0]);
            for (int i = 1; i < activePoints.Length; i++)
            {
                // Math.Round rounds halves to even, so levels 0 and 255 give 128, while 0 and 65
                // give 32.
                var value = (ushort)Math.Round((activePoints[i - 1] + activePoints[i]) / 2.0);
                points.Add(value);
                points.Add(activePoints[i]);
            }

            var interpIndices = new List<ulong>();

            foreach (var r in points)
            {
                foreach (var g in points)
                {
                    foreach (var b in points)
                    {
                        ulong index = Colorspace.EncodeRGB_Index(r, g, b);
                        int codeValue = CubeCollection.PackTo32Bit(r, g, b);

                        CubeData.TryGetSingleMeasure(codeValue, out MeasureDataPoint myPoints);
                        if (myPoints == null || !myPoints.IsSet)
                        {
                            interpIndices.Add(index);
                            // Parent ulong.MaxValue marks an original node; GetDLC_Splits treats
                            // that value as having no parent.
                            var node = new DLC_Node() {  Index = index, OriginalNode = true, Parent = ulong.MaxValue};
                            // Existing tracker entries are kept, so an index seen before keeps its
                            // earlier node.
                            if (!this.dlcParams.GenerationTracker.ContainsKey(index))
                            {
                                this.dlcParams.GenerationTracker.Add(index, node);
                            }
                        }
                    }
                }
            }

            // Gray points come from DoubleDensity over the luminance ramp, independent of the
            // chroma grid.
            var density = DisplayHardwareResponse.DoubleDensity(this.originalLuminanceRamp);
            foreach (var item in density)
            {
                ulong index = Colorspace.EncodeRGB_Index(item, item, item);
                int codeValue = CubeCollection.PackTo32Bit(item, item, item);

                CubeData.TryGetSingleMeasure(codeValue, out MeasureDataPoint myPoints);
                if (myPoints == null || !myPoints.IsSet)
                {
                    interpIndices.Add(index);
                    var node = new DLC_Node() { Index = index, OriginalNode = true, Parent = ulong.MaxValue };

                    if (!this.dlcParams.GenerationTracker.ContainsKey(index))
                    {
                        this.dlcParams.GenerationTracker.Add(index, node);
                    }
                }
            }

            // Grid points and gray points can coincide, so the list is deduplicated.
            var interps = interpIndices.Distinct().ToList();
            ushort blackPoint = _TargetingInfo.Perc0_Bit;
            return interps;

        }
        /// <summary>
        /// Count-only twin of the pre-DLC grid: builds the same midpoint grid without checking
        /// measurements or removing duplicates, so its Count is (2n-1)³ for n starting points;
        /// startintPoints must be non-empty.
        /// </summary>
        public static List<ulong> CountPreDLCPoints(ushort[] startintPoints)
        {

            var points = new List<ushort>();
            points.Add(startintPoints[0]);
            for (int i = 1; i < startintPoints.Length; i++)
            {
                var value = (ushort)Math.Round((startintPoints[i - 1] + startintPoints[i]) / 2.0);
                points.Add(value);
                points.Add(startintPoints[i]);
            }

            var interpIndices = new List<ulong>();

            foreach (var r in points)
            {
                foreach (var g in points)
                {
                    foreach (var b in points)
                    {
                        ulong index = Colorspace.EncodeRGB_Index(r, g, b);
                        interpIndices.Add(index);
                    }
                }
            }
            return interpIndices;
        }

        /// <summary>
        /// Predicts XYZ for every distinct point not yet profiled, by natural-neighbour
        /// interpolation over ProfiledPoints, and returns a map keyed by signal index. Already
        /// profiled points are omitted, so they are never scored. Each call updates the
        /// interpolation timers and the count that Time-mode estimation reads.
        /// </summary>
        private Dictionary<ulong, XYZ> GeneratePredictions(IEnumerable<ulong> lnextPoints)
        {
            var indexObjects = new List<INN_Node>();

            foreach (var point in lnextPoints.Distinct())
            {
                if (!ProfiledPoints.ContainsKey(point))
                {
                    Colorspace.DecodeIndexRGB(point, out ushort r, out ushort g, out ushort b);
                    var node = new ProfileSignalBasedNode((short)r, (short)g, (short)b, this._TargetingInfo);
                    indexObjects.Add(node);
                }
            }

            ColorspaceLUT_LookUpSpace lookUpSpace = ColorspaceLUT_LookUpSpace.XYZ;

            // LastInterpolateTimer measures only this call; TotalInterpolateTimer accumulates over
            // the whole run.
            this.LastInterpolateTimer.Reset();
            this.LastInterpolateTimer.Start();
            this.TotalInterpolateTimer.Start();

            // Interpolate fills the nodes in indexObjects, and their values are read back below.
            NaturalNeighborColorSpaceSpline.Interpolate(this.ProfiledPoints,indexObjects, lookUpSpace, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal, "iRP_PREDICT_NEXT_PASS");

            
            this.TotalInterpolateTimer.Stop();
            this.LastInterpolateTimer.Stop();
            this.interpolationCount++;

            var generatedPoints = new Dictionary<ulong, XYZ>();
            // Duplicate signal indexes keep the first prediction.
            foreach (var item in indexObjects)
            {
                var values = item.GetValues(ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);
                if (!generatedPoints.ContainsKey(item.SignalIndex))
                {
                    generatedPoints.Add(item.SignalIndex, new XYZ(values.Item1, values.Item2, values.Item3));
                }
            }

            return generatedPoints;
        }

        /// <summary>
        /// For each predicted point, compares the prediction with the real measurement in delta E,
        /// stores the score on its GenerationTracker node, and collects points over the threshold
        /// as refinement centres; points at or below it are marked final. Every predicted key must
        /// have a measurement and a tracker entry, because both are looked up directly.
        /// </summary>
        private static List<ulong> GetNextDLC_Set(Dictionary<ulong, INN_Node> profiledPoints, Dictionary<ulong, XYZ> interpolatedGuesses, CubeDataSet realData, ProfileDLC_Parameters dlcParams, TargetingInfo targetInfo)
        {
            double dE_MinPoint = double.MaxValue;
            double dE_MaxPoint = 0;
            var refinementPointCenters = new List<Tuple<ulong, double>>();
            foreach (var item in interpolatedGuesses)
            {
                var actualGuess = realData.GetSingleMeasureByColorspace(item.Key);

                // The prediction is normalised against the targeting ReferenceY before comparison,
                // like the measured side's XnYnZn.
                var nodePoint = new XnYnZn(item.Value, targetInfo.ReferenceY);
                var deltas = new DeltaEs(nodePoint, actualGuess.XnYnZn, targetInfo.TargetOptions.GamutCoordinates.White, targetInfo.ReferenceY);

                var dE = deltas.GetDE(dlcParams.dE_Formula);

                dlcParams.GenerationTracker[item.Key].dEValue = dE;

                dE_MaxPoint = Math.Max(dE, dE_MaxPoint);
                dE_MinPoint = Math.Min(dE, dE_MinPoint);

                // Example: with threshold 1.0, dE 2.3 makes the point a centre weighted 2.3, while
                // dE 0.8 marks it final.
                if (dE > dlcParams.dE_Threshold)
                {
                    refinementPointCenters.Add(new Tuple<ulong, double>(item.Key, deltas.GetDE(dlcParams.dE_Formula)));
                }
                else
                {
                    dlcParams.GenerationTracker[item.Key].FinalNode = true;
                }
            }


            // Children from several centres may coincide, so the result is deduplicated.
            return GetDiscoveredPoints(refinementPointCenters, profiledPoints, targetInfo, dlcParams).Distinct().ToList();
        }


        /// <summary>
        /// Builds a gray-only virtual LUT from the current profile and returns the RGB codes that
        /// LUT sends for each gray step, minus those already profiled, so the next batch measures
        /// the corrected grays. The original ramp is taken as ascending, since its first and last
        /// entries bound the steps. targetInfo is replaced only locally; the command's
        /// _TargetingInfo is untouched.
        /// </summary>
        private List<ulong> GetWhiteInterpolated(Dictionary<ulong, INN_Node> profiledPoints, ushort[] hardwareRamp, ushort[] originalRamps, CubeDataSet realData, TargetingInfo targetInfo)
        {
            ushort[] stepSelect;
            // Fewer than 64 hardware steps are densified with DoubleDensity; 64 or more are used
            // as given.
            if (hardwareRamp.Length < 64)
            {
                stepSelect = DisplayHardwareResponse.DoubleDensity(hardwareRamp);
            }
            else
            { 
                stepSelect = hardwareRamp;
            }
            var currentRamp = new List<ushort>();
            foreach (ushort value in stepSelect)
            {
                // Steps outside the original ramp's range are dropped and its two ends are forced
                // in, so the LUT covers exactly that range.
                if (value >= originalRamps.First() && value <= originalRamps.Last())
                {
                    currentRamp.Add(value);
                }
            }
            if (!currentRamp.Contains(originalRamps.First()))
                currentRamp.Insert(0, originalRamps.First());

            if (!currentRamp.Contains(originalRamps.Last()))
                currentRamp.Add(originalRamps.Last());

            var fullRamp = currentRamp.ToArray();

            var interpIndices = new List<ulong>();

            // The profile uses the current readings with drift correction, and on each pass the
            // uncorrected set is also written to the profile file at ProfilePath.
            var allPoints = GetProfileDataForDataSet(realData, targetInfo.TargetOptions, originalLuminanceRamp);
            var driftCookedPoints = DriftTracker.CookData(allPoints, false);
            Log.ProfileData = allPoints.ToArray();
            Log.DriftTracking = this.DriftTracker.MatrixSets.ToArray();
            Log.HasFullProfile = true;
            var profilePath = this.ProfilePath;

            Bootstrapper.WriteCubeProfile(Log.GetProfileOnlyData(), (profilePath));
            
            short min = (short)realData.LuminanceRamps.GetActiveBitIndexesAsShorts().First();
            short max = (short)realData.LuminanceRamps.GetActiveBitIndexesAsShorts().Last();
            // The LUT is built against an options copy restored from the targeting options'
            // serialized data and disposed after use.
            using (var pass = new OptionsMaster("interpolate"))
            {
                pass.RestoreSerializedData(targetInfo.TargetOptions.GetSerializedData());

                // One bit per 10-bit code, hence 1024 entries; each gray step is shifted from
                // 8-bit to 10-bit to select its bit.
                var whitePoints = new System.Collections.BitArray(1024, false);
                foreach (ushort item in fullRamp)
                {
                    whitePoints[Utility.Shift_8Bit_To_10Bit(item)] = true;
                }

                var lutCube = new CubeLUT_Control_Virtual(whitePoints);
                {
                    var profileInfo = new DisplayCharacterization(driftCookedPoints, pass.Is8Bit, pass.IsVideoLevels);
                    {
                        // The profile is resized onto basic ramps between the measured luminance
                        // min and max before the targeting for the LUT is built from it.
                        LogToProfile.GenerateBasicRamps(min, max, true, out var red, out var green, out var blue);
                        targetInfo = new TargetingInfo(profileInfo, profileInfo.Is8Bit, profileInfo.IsVideoLevels, pass);
                        profileInfo = LogToProfile.ResizeProfileDetail(targetInfo, red, green, blue, new List<INN_Node>());


                        targetInfo = new TargetingInfo(profileInfo, lutCube.Is8Bit, pass.IsVideoLevels, pass);
                        RetargetLutManager.SetAutoCubeRangeForProfile(lutCube, targetInfo, fullRamp);

                        // Built in GrayscaleOnly mode over the fullRamp range set just above.
                        RetargetLutManager.BuildVirtualLut(profileInfo, lutCube, pass, TargetingMode.GrayscaleOnly, Localizer.LOC("CALCULATE_WHITEPOINT_CUBE"));
                        foreach (var point in fullRamp)
                        {
                            var item = lutCube.GetBy8BitIndex(Colorspace.EncodeRGB_Index(point, point, point));

                            // The level from GetBitFromPercent is shifted right by 2 before
                            // encoding; for example, 1020 becomes 255.
                            ushort rLevel = (ushort)(Utility.GetBitFromPercent(item.Red, false, false) >> 2);
                            ushort gLevel = (ushort)(Utility.GetBitFromPercent(item.Green, false, false) >> 2);
                            ushort bLevel = (ushort)(Utility.GetBitFromPercent(item.Blue, false, false) >> 2);

                            var index = Colorspace.EncodeRGB_Index(rLevel, gLevel, bLevel);
                            // Corrected grays that were already read are skipped, so the white
                            // step ends when the LUT asks only for known codes.
                            if (!profiledPoints.ContainsKey(index))
                            {
                                interpIndices.Add(Colorspace.EncodeRGB_Index(rLevel, gLevel, bLevel));

                            }
                        }
                    }
                }
            }

            return interpIndices.Distinct().ToList();
        }

        /// <summary>
        /// Turns refinement centres into the next batch: the highest-dE centres split first,
        /// children keep the dE of the strongest centre that proposed them, and the list is cut to
        /// the generation and remaining-point budgets. An empty input returns at once without
        /// adding to PointsFound.
        /// </summary>
        private static List<ulong> GetDiscoveredPoints(List<Tuple<ulong, double>> refinementPointCenters, Dictionary<ulong, INN_Node> profiledPoints, TargetingInfo targetInfo, ProfileDLC_Parameters dlcParams)
        {
            if (refinementPointCenters.Count == 0)
            {
                return new List<ulong>();
            }

            // Descending dE order lets stronger centres claim shared children first; a later,
            // weaker centre cannot displace them.
            refinementPointCenters = refinementPointCenters.OrderByDescending(point => point.Item2).ToList();

            var newPoints = new Dictionary<ulong, Tuple<ulong, double>>();

            foreach (var node in refinementPointCenters)
            {
                GetDLC_Splits(profiledPoints, targetInfo, dlcParams, newPoints, node.Item1, node.Item2);
            }

            var interpPoints = new List<ulong>();
            if (newPoints.Count > 0)
            {
                // Children are ordered by inherited dE, so any cut keeps the highest-dE regions.
                interpPoints = newPoints.Values.OrderByDescending(val => val.Item2).ToList().Select(val => val.Item1).ToList();
                int refinePointMax = interpPoints.Count;
                // A zero threshold switches to the estimation schedule: the first generation's
                // size comes from RemainingEst over TotalDLC_Points, and later ones from
                // GenerationPercents indexed by the generations so far. Example: an entry of 0.25
                // with 2000 total DLC points caps the batch at 500.
                if (dlcParams.dE_Threshold == 0)
                {
                    if (dlcParams.PointsFound.Count == 0)
                    {
                        refinePointMax = (int)DLC_ProfileEstimation.RemainingEst.Interpolate(dlcParams.TotalDLC_Points);
                    }
                    else if (dlcParams.PointsFound.Count - 1 < DLC_ProfileEstimation.GenerationPercents.Length)
                    {

                        int nextBatch = (int)((DLC_ProfileEstimation.GenerationPercents[dlcParams.PointsFound.Count - 1]) * dlcParams.TotalDLC_Points);
                        refinePointMax = Math.Min(refinePointMax, nextBatch);

                    }
                }

                // The batch never exceeds the remaining budget and is never negative, so a spent
                // budget yields an empty batch and ends the run.
                refinePointMax = Math.Min(refinePointMax, dlcParams.TotalRemainingPoints);
                refinePointMax = Math.Max(refinePointMax, 0);

                if (interpPoints.Count > refinePointMax)
                {
                    interpPoints = interpPoints.GetRange(0, refinePointMax);
                }
            }


            interpPoints = interpPoints.Distinct().ToList();
            ushort blackPoint = targetInfo.Perc0_Bit;
            // The black patch is removed unless black is measured or adjusted to target.
            if (!targetInfo.TargetOptions.UseMeasuredBlack && !targetInfo.TargetOptions.AdjustBlackToTarget)
            {
                ulong blackIndex = Colorspace.EncodeRGB_Index(blackPoint, blackPoint, blackPoint);
                if (interpPoints.Contains(blackIndex))
                {
                    interpPoints.Remove(blackIndex);
                }
            }
            // PointsFound gains one entry per generation, and its count drives the
            // GenerationPercents lookup above.
            dlcParams.PointsFound.Add(interpPoints.Count);
            return interpPoints;
        }


        #region Goalseeking
        /// <summary>
        /// Proposes up to six children around one centre, a low and a high split on each of the
        /// red, green and blue axes, and records them in pointIndexes and GenerationTracker with
        /// this centre as parent.
        /// </summary>
        private static void GetDLC_Splits(Dictionary<ulong, INN_Node> profiledPoints, TargetingInfo targetInfo, ProfileDLC_Parameters dlcParams, Dictionary<ulong, Tuple<ulong, double>> pointIndexes, ulong centerIndex, double centerDe)
        {
            var indexes = new ulong?[6];

            GetRedIndexes(centerIndex, profiledPoints, targetInfo, out indexes[0], out indexes[1]);
            GetGreenIndexes(centerIndex, profiledPoints, targetInfo, out indexes[2], out indexes[3]);
            GetBlueIndexes(centerIndex, profiledPoints, targetInfo, out indexes[4], out indexes[5]);

            foreach (var childIndex in indexes)
            {
                if (childIndex.HasValue)
                {
                    // The child inherits the centre's dE, which ranks it against children of other
                    // centres.
                    var newIndex = new Tuple<ulong, double>(childIndex.Value, centerDe);
                    var childNode = new DLC_Node() { Parent = centerIndex };

                    // Seen this round already: the stronger centre wins both the ranking dE and
                    // the parent link, and ties keep the earlier one.
                    if (pointIndexes.ContainsKey(newIndex.Item1))
                    {
                        if (newIndex.Item2 > pointIndexes[newIndex.Item1].Item2)
                        {
                            pointIndexes[newIndex.Item1] = newIndex;
                            dlcParams.GenerationTracker[newIndex.Item1] = childNode;
                        }
                    }
                    else
                    {
                        pointIndexes.Add(newIndex.Item1, newIndex);
                        // First proposal this round for an index known from an earlier round: the
                        // parent is replaced if the old node had none, or if its parent scored
                        // lower than this centre; that parent must itself be in GenerationTracker.
                        if (dlcParams.GenerationTracker.ContainsKey(newIndex.Item1))
                        {
                            ulong parent = dlcParams.GenerationTracker[newIndex.Item1].Parent;
                            if(   parent == ulong.MaxValue ||
                                dlcParams.GenerationTracker[parent].dEValue < centerDe)
                            {
                                dlcParams.GenerationTracker[newIndex.Item1] = childNode;
                            }
                        }
                        else
                        {
                            dlcParams.GenerationTracker.Add(newIndex.Item1, childNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the red-axis split points for a centre: among profiled points with the same green
        /// and blue, the nearest lower and higher red levels bound each gap, and a child goes at
        /// the rounded midpoint. Example: centre red 128 with known reds 64 and 255 gives children
        /// at 96 and 192. A midpoint that lands on either end, as with neighbours 127 and 128,
        /// gives no child. With no known level on one side, the child goes at Perc0_Bit or Peak_Bit
        /// unless the centre is already there.
        /// </summary>
        private static void GetRedIndexes(ulong centerIndex, Dictionary<ulong, INN_Node> profiledPoints, TargetingInfo targetInfo,
            out ulong? redLowIndex, out ulong? redHighIndex)
        {
            Colorspace.DecodeIndexRGB(centerIndex, out ushort currentRedIndex, out ushort currentGreenIndex, out ushort currentBlueIndex);
            // we want to use the cube indexes measured to acquire the points considering 0.0 - 16.0, 238.0 - 255.0
            // that means point 16.0 could have been measured at 8.0 instead.

            redLowIndex = null;
            redHighIndex = null;
            // Scans all profiled nodes on every call, so the cost grows with ProfiledPoints.
            var currentPoints = profiledPoints.Values.Where(point => currentGreenIndex == point.SignalG && currentBlueIndex == point.SignalB).Select(point => point.SignalR).ToList();
            var lowerPoints = currentPoints.Where(index => index < currentRedIndex).ToList();
            var higherPoints = currentPoints.Where(index => index > currentRedIndex).ToList();

            if (lowerPoints.Count > 0)
            {
                short neighborPoint = lowerPoints.Max();

                ushort newPoint = GetClosestIndex(DLC_Density, (neighborPoint + currentRedIndex) / 2.0);
                if (newPoint != neighborPoint && newPoint != currentRedIndex)
                {
                    redLowIndex = Colorspace.EncodeRGB_Index(newPoint, currentGreenIndex, currentBlueIndex);
                }
            }
            else if (currentRedIndex != targetInfo.Perc0_Bit)
            {
                redLowIndex = Colorspace.EncodeRGB_Index(targetInfo.Perc0_Bit, currentGreenIndex, currentBlueIndex);
            }

            if (higherPoints.Count > 0)
            {
                short limitPoint = higherPoints.Min();

                ushort newPoint = GetClosestIndex(DLC_Density, (limitPoint + currentRedIndex) / 2.0);
                if (newPoint != limitPoint && newPoint != currentRedIndex)
                {
                    redHighIndex = Colorspace.EncodeRGB_Index(newPoint, currentGreenIndex, currentBlueIndex);
                }
            }
            else if (currentRedIndex != targetInfo.Peak_Bit)
            {
                redHighIndex = Colorspace.EncodeRGB_Index(targetInfo.Peak_Bit, currentGreenIndex, currentBlueIndex);
            }
        }

        /// <summary>
        /// Same search as GetRedIndexes along the green axis, with red and blue held fixed.
        /// </summary>
        private static void GetGreenIndexes(ulong centerIndex, Dictionary<ulong, INN_Node> profiledPoints, TargetingInfo targetInfo,
            out ulong? greenLowIndex, out ulong? greenHighIndex)
        {
            Colorspace.DecodeIndexRGB(centerIndex, out ushort currentRedIndex, out ushort currentGreenIndex, out ushort currentBlueIndex);
            // we want to use the cube indexes measured to acquire the points considering 0.0 - 16.0, 238.0 - 255.0
            // that means point 16.0 could have been measured at 8.0 instead.

            greenLowIndex = null;
            greenHighIndex = null;
            var currentPoints = profiledPoints.Values.Where(point => currentRedIndex == point.SignalR && currentBlueIndex == point.SignalB).Select(point => point.SignalG).ToList();
            var lowerPoints = currentPoints.Where(index => index < currentGreenIndex).ToList();
            var higherPoints = currentPoints.Where(index => index > currentGreenIndex).ToList();

            if (lowerPoints.Count > 0)
            {
                short neighborPoint = lowerPoints.Max();

                ushort newPoint = GetClosestIndex(DLC_Density, (neighborPoint + currentGreenIndex) / 2.0);
                if (newPoint != neighborPoint && newPoint != currentGreenIndex)
                {
                    greenLowIndex = Colorspace.EncodeRGB_Index(currentRedIndex, newPoint, currentBlueIndex);
                }
            }
            else if (currentGreenIndex != targetInfo.Perc0_Bit)
            {
                greenLowIndex = Colorspace.EncodeRGB_Index(currentRedIndex, targetInfo.Perc0_Bit, currentBlueIndex);
            }

            if (higherPoints.Count > 0)
            {
                short limitPoint = higherPoints.Min();

                ushort newPoint = GetClosestIndex(DLC_Density, (limitPoint + currentGreenIndex) / 2.0);
                if (newPoint != limitPoint && newPoint != currentGreenIndex)
                {
                    greenHighIndex = Colorspace.EncodeRGB_Index(currentRedIndex, newPoint, currentBlueIndex);
                }
            }
            else if (currentGreenIndex != targetInfo.Peak_Bit)
            {
                greenHighIndex = Colorspace.EncodeRGB_Index(currentRedIndex, targetInfo.Peak_Bit, currentBlueIndex);
            }
        }

        /// <summary>
        /// Same search as GetRedIndexes along the blue axis, with red and green held fixed.
        /// </summary>
        private static void GetBlueIndexes(ulong centerIndex, Dictionary<ulong, INN_Node> profiledPoints, TargetingInfo targetInfo,
            out ulong? blueLowIndex, out ulong? blueHighIndex)
        {
            Colorspace.DecodeIndexRGB(centerIndex, out ushort currentRedIndex, out ushort currentGreenIndex, out ushort currentBlueIndex);

            // we want to use the cube indexes measured to acquire the points considering 0.0 - 16.0, 238.0 - 255.0
            // that means point 16.0 could have been measured at 8.0 instead.
            blueLowIndex = null;
            blueHighIndex = null;
            var currentPoints = profiledPoints.Values.Where(point => currentRedIndex == point.SignalR && currentGreenIndex == point.SignalG).Select(point => point.SignalB).ToList();
            var lowerPoints = currentPoints.Where(index => index < currentBlueIndex).ToList();
            var higherPoints = currentPoints.Where(index => index > currentBlueIndex).ToList();

            if (lowerPoints.Count > 0)
            {
                short neighborPoint = lowerPoints.Max();

                ushort newPoint = GetClosestIndex(DLC_Density, (neighborPoint + currentBlueIndex) / 2.0);
                if (newPoint != neighborPoint && newPoint != currentBlueIndex)
                {
                    blueLowIndex = Colorspace.EncodeRGB_Index(currentRedIndex, currentGreenIndex, newPoint);
                }
            }
            else if (currentBlueIndex != targetInfo.Perc0_Bit)
            {
                blueLowIndex = Colorspace.EncodeRGB_Index(currentRedIndex, currentGreenIndex, targetInfo.Perc0_Bit);
            }

            if (higherPoints.Count > 0)
            {
                short limitPoint = higherPoints.Min();

                ushort newPoint = GetClosestIndex(DLC_Density, (limitPoint + currentBlueIndex) / 2.0);
                if (newPoint != limitPoint && newPoint != currentBlueIndex)
                {
                    blueHighIndex = Colorspace.EncodeRGB_Index(currentRedIndex, currentGreenIndex, newPoint);
                }
            }
            else if (currentBlueIndex != targetInfo.Peak_Bit)
            {
                blueHighIndex = Colorspace.EncodeRGB_Index(currentRedIndex, currentGreenIndex, targetInfo.Peak_Bit);
            }
        }
        /// <summary>
        /// Returns the split target rounded with Math.Round's default to-even rule, so 191.5 gives
        /// 192 and 190.5 gives 190.
        /// </summary>
        private static ushort GetClosestIndex(ushort[] activePoints, double splitTarget)
        {
            var newPoint = (ushort)Math.Round(splitTarget);

            return newPoint;
        }
        #endregion

        /// <summary>
        /// Builds the final full-gamut LUT into controlsToSet from every reading: writes the
        /// profile to ProfilePath, builds targeting from a resized profile, sets the display's auto
        /// cube range and fills the virtual LUT. It also replaces _TargetingInfo.
        /// </summary>
        public void SetInterpolatedData(CubeLUT_Control_Virtual controlsToSet)
        {
            var allLutData = GetProfileDataForDataSet(this.CubeData, OptionInfo, originalChromaRamp);

            // We don't want to cook the data when we have extended EOTF so that we don't have any 
            // variance in the profile to status points, so implemented a marker interface IFixedLuminanceEOTF
            // as a test for null data this is also used by profile midlayer on profile status points matching

            List<XML_DataSet_XYZData> driftCookedPoints;

            if (OptionInfo.GammaController is IFixedLuminanceEOTF)
            {
                driftCookedPoints = allLutData;
            }
            else
            {
                driftCookedPoints = DriftTracker.CookData(allLutData, false);
            }

            Log.ProfileData = allLutData.ToArray();
            Log.DriftTracking = this.DriftTracker.MatrixSets.ToArray();
            Log.HasFullProfile = true;
            var profilePath = this.ProfilePath;

            Bootstrapper.WriteCubeProfile(Log.GetProfileOnlyData(), (profilePath));

            using (var pass = new OptionsMaster("interpolate"))
            {
                pass.RestoreSerializedData(OptionInfo.GetSerializedData());
                var profileInfo = new DisplayCharacterization(driftCookedPoints, pass.Is8Bit, pass.IsVideoLevels);
                short min = (short)CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts().First();
                short max = (short)CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts().Last();

                LogToProfile.GenerateBasicRamps(min, max, true, out var red, out var green, out var blue);
                this._TargetingInfo = new TargetingInfo(profileInfo, profileInfo.Is8Bit, profileInfo.IsVideoLevels, pass);
                profileInfo = LogToProfile.ResizeProfileDetail(this._TargetingInfo, red, green, blue, new List<INN_Node>());


                // Final targeting takes its bit depth from the display's AutoCalPoints, and the
                // cube range comes from the display LUT's available indexes.
                this._TargetingInfo = new TargetingInfo(profileInfo, display.AutoCalPoints.Is8Bit, pass.IsVideoLevels, pass);
                RetargetLutManager.SetAutoCubeRangeForProfile(display.AutoCalPoints, _TargetingInfo, display.Cube_LUT.AvailableIndexes);
                RetargetLutManager.BuildVirtualLut(profileInfo, controlsToSet, pass, TargetingMode.FullGamut, Localizer.LOC("CALCULATE_FINAL_CUBE"));
            }
        }

        /// <summary>
        /// Collects profile samples from CubeData: every set full measurement, plus set black
        /// points even when they are min measurements. A guessed black is appended when the gray at
        /// the chroma ramp's lowest level is unset; originalChromaRamp must be non-null and
        /// non-empty.
        /// </summary>
        private static List<XML_DataSet_XYZData> GetProfileDataForDataSet(XYZ_CalDataSet cubeData, IOptions options, ushort[] originalChromaRamp)
        {
            List<XML_DataSet_XYZData> dataSetPoints = new List<XML_DataSet_XYZData>();

            foreach (var item in cubeData.Measurements)
            {
                // if the item is a full measurement add it
                if (item.IsSet && !item.IsMinMeasurement)
                {
                    dataSetPoints.Add(new XML_DataSet_XYZData()
                    {
                        Index = item.ColorspaceIndex,
                        IsColorspaceIndex = true,
                        X = item.X,
                        Y = item.Y,
                        Z = item.Z,
                        ReadTime = item.ReadTimeStamp
                    });
                }
                // if its black use the black or else guess at black and leave it off
                else if (item.IsSet && item.IsBlack)
                {
                    dataSetPoints.Add(new XML_DataSet_XYZData()
                    {
                        Index = item.ColorspaceIndex,
                        IsColorspaceIndex = true,
                        X = item.X,
                        Y = item.Y,
                        Z = item.Z,
                        ReadTime = item.ReadTimeStamp
                    });
                }
            }

            ulong blackRGB = Colorspace.EncodeRGB_Index(originalChromaRamp.Min(), originalChromaRamp.Min(), originalChromaRamp.Min());
            MeasureDataPoint blackCheck = cubeData.Measurements.GetByColorspaceIndex(blackRGB);

            // we don't have a 0,0,0 measurement fake it a little
            if (!blackCheck.IsSet)
            {
                // The guess is added only when no reading exists, so a real black is always used
                // when present.
                var blackGuess = MakeBlackGuess(cubeData, options, originalChromaRamp);
                dataSetPoints.Add(blackGuess);
            }

            return dataSetPoints;
        }

        /// <summary>
        /// Estimates black XYZ from the gray ramp: the lowercase x and y of the measured gray
        /// levels after the first are fitted against Y with linear splines, evaluated at the black
        /// target, and converted back with Formulas.XZ. The result has Y equal to the target and no
        /// read time.
        /// </summary>
        private static XML_DataSet_XYZData MakeBlackGuess(XYZ_CalDataSet cubeData, IOptions options, ushort[] originalChromaRamp)
        {
            // check to see if black was actually measured we usually get it to cacluate the Xn, Yn, Zn on the ramps
            // but it isn't always.   
            ushort minBackRamp = originalChromaRamp.First();
            ulong blackRGB = Colorspace.EncodeRGB_Index(minBackRamp, minBackRamp, minBackRamp);

            // when ramp lenght == 17 we the measurement needs predicted because the 16 value is .97 cd/m (59,59,59) we can
            // do in Xyz which seems to work well given the curve
            List<MeasureDataPoint> blackPoints = new List<MeasureDataPoint>();
            // Starts at 1 to leave out the first ramp level, the one being guessed.
            for (int i = 1; i < originalChromaRamp.Length ; i++)
            {
                ulong index = Colorspace.EncodeRGB_Index(originalChromaRamp[i], originalChromaRamp[i], originalChromaRamp[i]);
                MeasureDataPoint point = cubeData.GetSingleMeasureByColorspace(index);
                blackPoints.Add(point);
            }
            // spline maps Y to point.x and splinex maps Y to point.y; their results go to interY
            // and interx respectively.
            var spline = LinearSpline.Interpolate(blackPoints.Select((point => point.Y)).ToList(),
                                blackPoints.Select((point => point.x)).ToList());
            var splinex = LinearSpline.Interpolate(blackPoints.Select((point => point.Y)).ToList(),
                                blackPoints.Select((point => point.y)).ToList());
            // The 1e-11 floor keeps the target above zero when no black target is set.
            double targY = Math.Max(options.BlackLevelTarget, 1e-11);
            double interY = spline.Interpolate(targY);
            double interx = splinex.Interpolate(targY);
            AppLogger.LogMessage(LoggingCategory.Debug, $"Predicted black point {interY.ToString("0.####")}, {interx.ToString("0.####")}, {targY.ToString("0.######")}");
            Formulas.XZ(interY, interx, targY, out double interX, out double interZ);
            return new XML_DataSet_XYZData()
            {
                Index = blackRGB,
                IsColorspaceIndex = true,
                X = interX,
                Y = targY, 
                Z = interZ
            };
        }

        /// <summary>
        /// Forwards the read parameters to the drift tracker as well, so its matrix reads use the
        /// same context, source and meter as the profile reads.
        /// </summary>
        internal override void UpdateReadParams(CalContext currentContext, ReadTypeInfo readInfo, CalPatternSource source, CalMeter meter, IOptions options)
        {
            base.UpdateReadParams(currentContext, readInfo, source, meter, options);
            DriftTracker.UpdateReadParams(currentContext, readInfo, source, meter, options);
        }

        /// <summary>
        /// Step-8 levels from 0 to 248 plus 255; passed as the activePoints argument of
        /// GetClosestIndex.
        /// </summary>
        private static ushort[] DLC_Density = new ushort[]
        {
            0, 8, 16, 24, 32, 40, 48, 56, 64, 72, 80, 88, 96, 104, 112, 120, 128,
            136, 144, 152, 160, 168, 176, 184, 192, 200, 208, 216, 224, 232, 240, 248, 255
        };

        /// <summary>
        /// Prediction-pass count read by UpdateRemainingPoints to reserve time for the passes still
        /// expected.
        /// </summary>
        int interpolationCount = 0;
        /// <summary>
        /// Run-long interpolation time, subtracted from the elapsed time to get the per-read speed.
        /// </summary>
        Stopwatch TotalInterpolateTimer = new Stopwatch();
        /// <summary>
        /// Duration of the latest interpolation, used as the cost of each remaining one.
        /// </summary>
        Stopwatch LastInterpolateTimer = new Stopwatch();

        /// <summary>
        /// Cancelling also stops the drift timers, which otherwise stop only when the refinement
        /// rounds finish.
        /// </summary>
        public override void CleanUpOnCancel()
        {
            base.CleanUpOnCancel();
            this.DriftTracker.StopTimers();
        }
    }
}
