/*
 * Runs a full grayscale calibration as a chain of sub-commands, advanced one at a time by a small
 * state machine: reference white (peak or 100%), then black, then single levels from the highest
 * down, then overlapping point sets that roll down the scale. The constructor asks the hardware
 * response for one adjustment per LUT point, links each to the one above it, and sorts them into
 * the white and black wrappers and the straight and rolling queues. Callers alternate
 * GetCurrentIOCommand, which first asks for a 1D LUT reset, with SetMeasuredState, which passes
 * each reading to the current sub-command and moves on once it completes. While a single level is
 * being adjusted, GetChange rebuilds red, green, blue and luma splines across the levels visited
 * so far, for use by the spline IO command.
 */
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Implements the multi-point and spline-source interfaces by forwarding to whichever
    /// sub-command is current. Completed and CompletedSuccessfully describe only that command, so
    /// the run ends when the last dequeued command finishes and no queue has anything left.
    /// </summary>
    public class GrayscaleFull_UnAligned_Cal : DisplayCommand, I_MultiPoint_RGB_G_Adjust, ILutSplineSource
    {
        /// <summary>
        /// Phase used by PopCurrentQueueItem. It only moves forward: RefWhite to Black or Straight,
        /// then Straight to Rolling.
        /// </summary>
        private CommandState CurrentState = CommandState.CalibrateRefWhite;
        /// <summary>
        /// Set by OrderCalibrateCommands when a peak point (video levels only) or a point at or
        /// above 100% exists. When it is set it runs first, and only then are straight commands
        /// queued.
        /// </summary>
        private WhiteCommands WhiteCommand;
        /// <summary>
        /// Set only when black must be calibrated to target and a 0% point exists. It runs right
        /// after white.
        /// </summary>
        private BlackCommands BlackCommand;
        /// <summary>
        /// Overlapping point sets built from consecutive levels, highest first. They run after
        /// every straight command.
        /// </summary>
        private Queue<CalibrationInteractivePointSet> RollingCommands = null;
        /// <summary>
        /// Single-level commands, highest level first. The white and black commands are excluded.
        /// </summary>
        private Queue<IGrayscaleSingleComponent> StraightCommands = null;
        /// <summary>
        /// Command that receives measurements. When the queues run dry it stays on the last
        /// finished command.
        /// </summary>
        private IComposableCalibrationCommand CurrentCommand = null;

        private IOptionsForIO Options = null;
        private readonly int bit_0_perc;
        private readonly int bit_100_perc;
        private readonly int bit_50_perc;
        private readonly int bit_25_perc;
        private readonly int bit_75_perc;
        /// <summary>
        /// Largest bit code for the chosen bit depth. It is compared with the top active LUT index
        /// and is preferred as the white point under video levels.
        /// </summary>
        private readonly int bit_Peak;
        private readonly DisplayHardwareResponse hwResponse;
        private readonly IGammaFormula gammaForumula;
        /// <summary>
        /// Passed to every GetGSAdjustment call, both here and for the luma-only black stage.
        /// </summary>
        private readonly double DeltaE_Threshold;
        private readonly DeltaEFormulas DeltaE_Formula;

        /// <summary>
        /// Levels visited so far, including the current one. Entries are appended in visiting
        /// order, and GetChange sorts the list in place. The spline builders read stored LUT values
        /// for these levels and fresh values for the current one. Rolling sets add nothing.
        /// </summary>
        private List<int> CompletedAndCurrentLevel = new List<int>();
        /// <summary>
        /// Every per-level adjustment that the hardware response returned, highest bit level first.
        /// The luma-only black command may be appended to it later.
        /// </summary>
        List<IGrayscaleSingleComponent> CalibrateCommands = new List<IGrayscaleSingleComponent>();


        /// <summary>
        /// Rebuilt on each single-level GetChange call and null until the first one.
        /// </summary>
        public IInterpolation RedSpline { get; private set; }
        public IInterpolation GreenSpline { get; private set; }
        public IInterpolation BlueSpline { get; private set; }
        public IInterpolation LumaSpline { get; private set; }
        public GrayscaleLUT CurrentLut { get; private set; }

        /// <summary>
        /// Captures settings, builds one adjustment per LUT point, orders them, and selects the
        /// first current command, whose status message becomes this command's message.
        /// </summary>
        public GrayscaleFull_UnAligned_Cal(DisplayHardwareResponse hwResponse, GrayScaleDataSet dataSet, IOptionsForIO optionInfo, double deltaE_Threshold, DeltaEFormulas deltaE_Formula)
        {
            this.Options = optionInfo;
            this.hwResponse = hwResponse;
            this.gammaForumula = optionInfo.GammaController;
            DeltaE_Threshold = deltaE_Threshold;
            DeltaE_Formula = deltaE_Formula;
            this.CurrentLut = hwResponse.ActiveGrayscaleLUT;
            // Bit codes for the target percentages under the chosen bit depth and range. The 0%,
            // 100% and peak codes drive the ordering and the spline anchors.
            bit_0_perc = Utility.GetBitFromPercent(0, optionInfo.Is8Bit, optionInfo.IsVideoLevels);
            bit_100_perc = Utility.GetBitFromPercent(100, optionInfo.Is8Bit, optionInfo.IsVideoLevels);
            bit_50_perc = Utility.GetBitFromPercent(50, optionInfo.Is8Bit, optionInfo.IsVideoLevels);
            bit_25_perc = Utility.GetBitFromPercent(24, optionInfo.Is8Bit, optionInfo.IsVideoLevels);
            bit_75_perc = Utility.GetBitFromPercent(75, optionInfo.Is8Bit, optionInfo.IsVideoLevels);
            bit_Peak = Utility.GetMaxBit(optionInfo.Is8Bit);


            // True when the highest active LUT index equals the peak code. Combined with video
            // levels, this sets the flag handed to every GetGSAdjustment call below.
            var hasPeakLevel = hwResponse.ActiveGrayscaleLUT.ActiveLUTPoints.GetActiveBitIndexes().Max() == bit_Peak;
            var ignoreFistRGBsplit = optionInfo.IsVideoLevels && hasPeakLevel;
            IGrayscaleSingleComponent priorCommand = null;
            // Walks a copy of the LUT points from the highest bit level down. Each kept
            // adjustment's PreviousDataPoint is therefore the data point of the next higher level
            // that produced one. For example, with levels 240, 200 and 160 where 200 yields null,
            // 160 is linked to 240.
            foreach (GrayscaleLUTPoint lut in new List<GrayscaleLUTPoint>(hwResponse.ActiveGrayscaleLUT.LUT.Values).OrderByDescending(point => point.BitLevel))
            {
                var level = lut.BitLevel;
                var result = (IGrayscaleSingleComponent)hwResponse.GetGSAdjustment(dataSet, level, double.NaN, LuminanceTypes.All, optionInfo, DeltaE_Threshold, DeltaE_Formula, this.Log, ignoreFistRGBsplit);
                // Null results are dropped without breaking the chain, because priorCommand only
                // advances on kept results.
                if (result != null)
                {
                    if (priorCommand != null)
                    {
                        result.PreviousDataPoint = priorCommand.DataPoint;
                    }
                    CalibrateCommands.Add(result);
                    priorCommand = result;
                }
            }
            // Fills WhiteCommand, BlackCommand and both queues. It must run before the first
            // current command is chosen below.
            OrderCalibrateCommands(CalibrateCommands, optionInfo, dataSet, out StraightCommands, out RollingCommands);

            // Both flags are recomputed from the straight queue, replacing the values assigned
            // inside OrderCalibrateCommands. A level counts only if it is queued as a straight
            // command.
            ReadsBlack = StraightCommands.Any((levelCommand) => { return levelCommand.Level == bit_0_perc; });
            ReadsWhite = StraightCommands.Any((levelCommand) => { return levelCommand.Level == bit_100_perc; });

            // White goes first when present, and its level is recorded so the splines treat it as
            // visited. Otherwise the state machine picks black or the first straight command.
            if (WhiteCommand != null)
            {
                CurrentCommand = WhiteCommand;
                CompletedAndCurrentLevel.Add(WhiteCommand.Command.Level);
            }
            else
            {
                PopCurrentQueueItem();
            }
            this.StatusMessage = CurrentCommand.StatusMessage;
        }

        /// <summary>
        /// Advances CurrentCommand after the current one completes, according to CurrentState. Each
        /// dequeued straight level is appended to CompletedAndCurrentLevel; rolling sets are not.
        /// When a queue is empty, CurrentCommand keeps its finished command, so Completed stays
        /// true and the run ends.
        /// </summary>
        private void PopCurrentQueueItem()
        {
            switch (CurrentState)
            {
                case CommandState.CalibrateRefWhite:
                    // RefWhite moves to Black when a black command exists. Otherwise it goes
                    // directly to the first straight command.
                    if (BlackCommand != null)
                    {
                        CurrentCommand = BlackCommand;
                        CompletedAndCurrentLevel.Add(bit_0_perc);
                        CurrentState = CommandState.CalibrateBlack;
                    }
                    else
                    {
                        if (StraightCommands.Count > 0)
                        {
                            CurrentCommand = StraightCommands.Dequeue();
                            CompletedAndCurrentLevel.Add((CurrentCommand as IGrayscaleSingleComponent).Level);
                        }
                        // The state moves even when nothing was dequeued, so the next call reaches
                        // the rolling queue.
                        CurrentState = CommandState.CalibrateStraight;
                    }
                    break;
                case CommandState.CalibrateBlack:
                    if (StraightCommands.Count > 0)
                    {
                        CurrentCommand = StraightCommands.Dequeue();
                        CompletedAndCurrentLevel.Add((CurrentCommand as IGrayscaleSingleComponent).Level);
                    }
                    CurrentState = CommandState.CalibrateStraight;
                    break;
                case CommandState.CalibrateStraight:
                    if (StraightCommands.Count > 0)
                    {
                        CurrentCommand = StraightCommands.Dequeue();
                        CompletedAndCurrentLevel.Add((CurrentCommand as IGrayscaleSingleComponent).Level);
                    }
                    else
                    {
                        // Straight queue exhausted: the first rolling set is taken here and the
                        // phase switches to Rolling.
                        if (RollingCommands.Count > 0)
                        {
                            CurrentCommand = RollingCommands.Dequeue();
                        }
                        CurrentState = CommandState.CalibrateRolling;
                    }
                    break;
                case CommandState.CalibrateRolling:
                    if (RollingCommands.Count > 0)
                    {
                        // When the finished set reports LowAdjusted false, one set is dequeued and
                        // immediately replaced by the next one, if any. With S1, S2 and S3 queued,
                        // S1 is passed over and S2 becomes current. When LowAdjusted is true, only
                        // one dequeue happens.
                        if (CurrentCommand is CalibrationInteractivePointSet && !((CalibrationInteractivePointSet)CurrentCommand).LowAdjusted)
                        {
                            CurrentCommand = RollingCommands.Dequeue();
                        }
                        if (RollingCommands.Count > 0)
                        {
                            CurrentCommand = RollingCommands.Dequeue();
                        }
                    }
                    break;
            }


            // Refreshed on every call, even when the command did not change.
            this.StatusMessage = CurrentCommand.StatusMessage;
        }
        public override DisplayCommandTypes DisplayCommandType
        {
            get { return DisplayCommandTypes.FullGrayscaleCal; }
        }
        internal override RunType RunType
        {
            get { return RunType.GrayScale; }
        }
        internal override bool IsInitialized
        {
            get
            {
                // Reports initialized while the LUT reset is still pending or when there is no
                // current command, so the reset can be issued without waiting on a sub-command.
                return this.CurrentCommand == null || needsReset || CurrentCommand.IsInitialized;
            }
        }
        /// <summary>
        /// Only a single-level component can report a bottomed-out channel. Any other current
        /// command gives false.
        /// </summary>
        public bool ChannelBottomedOut
        {
            get { return CurrentCommand is IGrayscaleSingleComponent && (CurrentCommand as IGrayscaleSingleComponent).ChannelBottomedOut; }
        }
        public GrayscaleLUTPoint PreviousPoint
        {
            // Null unless the current command is a single-level component.
            get { return CurrentCommand is IGrayscaleSingleComponent ? ((CurrentCommand as IGrayscaleSingleComponent).PreviousLUT_Point) : null; }
        }
        /// <summary>
        /// Level-addressed variant. It forwards to a current command that itself handles multiple
        /// points, or to a single-level or black command whose level equals currentLevel. When no
        /// branch matches, the ref values are left untouched and All is reported.
        /// </summary>
        public void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {
            channelsToUpdate = LuminanceTypes.All;

            if (CurrentCommand is I_MultiPoint_RGB_G_Adjust)
            {
                (CurrentCommand as I_MultiPoint_RGB_G_Adjust).GetChange(currentLevel, ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                return;
            }

            // A single-level command at a different level is ignored, so only its own LUT entry is
            // changed.
            if (CurrentCommand is IGrayscaleSingleComponent)
            {
                if ((CurrentCommand as IGrayscaleSingleComponent).Level == currentLevel)
                {
                    (CurrentCommand as IGrayscaleSingleComponent).GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                    return;
                }
            }
            else if (CurrentCommand is BlackCommands && (CurrentCommand as BlackCommands).Level == currentLevel)
            {
                (CurrentCommand as BlackCommands).GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
            }
        }

        /// <summary>
        /// Applies the current single-level adjustment to the ref values, then rebuilds the four
        /// splines from the visited levels, using the fresh values at the current level. The spline
        /// IO command can then shape the rest of the LUT around that point. When the current
        /// command is not a single-level component, the values and splines are left untouched.
        /// </summary>
        public void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {
            
            if (CurrentCommand is IGrayscaleSingleComponent)
            {
                (CurrentCommand as IGrayscaleSingleComponent).GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);

                var level = (CurrentCommand as IGrayscaleSingleComponent).Level;

                //New collections to hold LUT chart
                var levelList = new List<double>();
                var redSplineAdjustValues = new List<double>();
                var greenSplineAdjustValues = new List<double>();
                var blueSplineAdjustValues = new List<double>();
                var lumaSplineAdjustValues = new List<double>();

                // Adds a 0% anchor when black has not been visited. A ramp LUT anchors at 0. Other
                // LUTs reuse the values of the lowest visited level (the fresh values if that
                // level is current), so the linear curve is flat below it.
                if (!CompletedAndCurrentLevel.Contains(bit_0_perc) && level != bit_0_perc)
                {
                    levelList.Add(bit_0_perc);
                    if (CurrentLut.IsRampLUT)
                    {
                        redSplineAdjustValues.Add(0);
                        greenSplineAdjustValues.Add(0);
                        blueSplineAdjustValues.Add(0);
                        lumaSplineAdjustValues.Add(0);
                    }
                    else
                    {
                        var minBit = CompletedAndCurrentLevel.Min();
                        if (level == minBit)
                        {
                            redSplineAdjustValues.Add(redLutVal);
                            greenSplineAdjustValues.Add(greenLutVal);
                            blueSplineAdjustValues.Add(blueLutVal);
                            lumaSplineAdjustValues.Add(gammaLutVal);
                        }
                        else
                        {
                            redSplineAdjustValues.Add(CurrentLut.LUT[minBit].Red);
                            greenSplineAdjustValues.Add(CurrentLut.LUT[minBit].Green);
                            blueSplineAdjustValues.Add(CurrentLut.LUT[minBit].Blue);
                            lumaSplineAdjustValues.Add(CurrentLut.LUT[minBit].Luma);
                        }
                    }
                }
                // Sorting keeps the visited levels ascending between the 0% anchor added above and
                // the 100% anchor added below.
                CompletedAndCurrentLevel.Sort();
                // Trace with a ramp LUT where 180 and 200 are visited, 200 is current and neither
                // end is done: levelList becomes [0% code, 180, 200, 100% code]. The values are
                // [0, LUT at 180, fresh values, 100]. That is four points, so a linear spline is
                // used.
                foreach (var done in CompletedAndCurrentLevel)
                {
                    if (level == done)
                    {
                        levelList.Add(level);
                        redSplineAdjustValues.Add(redLutVal);
                        greenSplineAdjustValues.Add(greenLutVal);
                        blueSplineAdjustValues.Add(blueLutVal);
                        lumaSplineAdjustValues.Add(gammaLutVal);
                    }
                    else
                    {
                        levelList.Add(done);
                        redSplineAdjustValues.Add(CurrentLut.LUT[done].Red);
                        greenSplineAdjustValues.Add(CurrentLut.LUT[done].Green);
                        blueSplineAdjustValues.Add(CurrentLut.LUT[done].Blue);
                        lumaSplineAdjustValues.Add(CurrentLut.LUT[done].Luma);
                    }
                }

                //For Mono display and when the hardware defines 8-bit. We don't want to add the values to the chart if the following condidtions.
                //100% bit does NOT exist in the LUT
                //peak does NOT exist in the LUT
                //we are not on this point.
                //also explicitly check that for mono the were no other lut entries added
                if (!CompletedAndCurrentLevel.Contains(bit_100_perc) && !CompletedAndCurrentLevel.Contains(bit_Peak) && level != bit_100_perc && level != bit_Peak)
                {
                    levelList.Add(bit_100_perc);
                    redSplineAdjustValues.Add(100);
                    greenSplineAdjustValues.Add(100);
                    blueSplineAdjustValues.Add(100);
                    lumaSplineAdjustValues.Add(100);

                    //If 8, lets change wording for the white channel to mono
                    if (hwResponse.Display.Controls.grayscaleControls == Grayscale_ControlType.LUT_8bit)
                    {
                        channelsToUpdate = LuminanceTypes.Mono;
                    }
                    else if (CurrentLut.LUT.Keys.Contains(bit_100_perc))  //defensive programming check.
                    {
                        throw new System.Exception("If 100% exists, it should be the first command executed. We should never have it exist in the LUT and not have it either be the active command or a completed command.");
                    }
                }

                // Math.NET's Akima interpolation needs at least five samples. It is therefore only
                // used for ramp LUTs with five or more points; everything else gets a piecewise
                // linear spline.
                if (levelList.Count >= 5 && CurrentLut.IsRampLUT)
                {
                    RedSpline = CubicSpline.InterpolateAkima(levelList, redSplineAdjustValues);
                    GreenSpline = CubicSpline.InterpolateAkima(levelList, greenSplineAdjustValues);
                    BlueSpline = CubicSpline.InterpolateAkima(levelList, blueSplineAdjustValues);
                    LumaSpline = CubicSpline.InterpolateAkima(levelList, lumaSplineAdjustValues);
                }
                else
                {
                    RedSpline = LinearSpline.Interpolate(levelList.ToArray(), redSplineAdjustValues.ToArray());
                    GreenSpline = LinearSpline.Interpolate(levelList.ToArray(), greenSplineAdjustValues.ToArray());
                    BlueSpline = LinearSpline.Interpolate(levelList.ToArray(), blueSplineAdjustValues.ToArray());
                    LumaSpline = LinearSpline.Interpolate(levelList.ToArray(), lumaSplineAdjustValues.ToArray());
                }

                // For a non-ramp LUT with luma active, the RGB splines are rebuilt over every LUT
                // key. They use fresh values at the current level, stored values for visited
                // levels, and each point's RGB default for levels not yet reached. LumaSpline
                // keeps the curve built above.
                if (!CurrentLut.IsRampLUT && CurrentLut.IsLumaActive)
                {
                    //Create entirely new chart for RGB by level for RGB only calibrations.
                    var rgbRedSplineAdjustValues = new List<double>();
                    var rgbGreenSplineAdjustValues = new List<double>();
                    var rgbBlueSplineAdjustValues = new List<double>();

                    // Keys and values come from enumerating the same dictionary in the same order,
                    // so each x stays paired with its y.
                    var rgbLevelList = CurrentLut.LUT.Keys.Select(key => (double)key).ToList();
                    foreach (var completedLevel in CurrentLut.LUT.Keys)
                    {
                        if (completedLevel == level)
                        {
                            rgbRedSplineAdjustValues.Add(redLutVal);
                            rgbGreenSplineAdjustValues.Add(greenLutVal);
                            rgbBlueSplineAdjustValues.Add(blueLutVal);

                        }
                        else if (CompletedAndCurrentLevel.Contains(completedLevel))
                        {
                            rgbRedSplineAdjustValues.Add(CurrentLut.LUT[completedLevel].Red);
                            rgbGreenSplineAdjustValues.Add(CurrentLut.LUT[completedLevel].Green);
                            rgbBlueSplineAdjustValues.Add(CurrentLut.LUT[completedLevel].Blue);

                        }
                        else
                        {
                            rgbRedSplineAdjustValues.Add(CurrentLut.LUT[completedLevel].RGB_Info.Default);
                            rgbGreenSplineAdjustValues.Add(CurrentLut.LUT[completedLevel].RGB_Info.Default);
                            rgbBlueSplineAdjustValues.Add(CurrentLut.LUT[completedLevel].RGB_Info.Default);
                        }
                    }
                    RedSpline = LinearSpline.Interpolate(rgbLevelList.ToArray(), rgbRedSplineAdjustValues.ToArray());
                    GreenSpline = LinearSpline.Interpolate(rgbLevelList.ToArray(), rgbGreenSplineAdjustValues.ToArray());
                    BlueSpline = LinearSpline.Interpolate(rgbLevelList.ToArray(), rgbBlueSplineAdjustValues.ToArray());
                }

                return;
            }

            // Reached only when the current command is not a single-level component. The ref
            // values pass through unchanged.
            channelsToUpdate = LuminanceTypes.All;
        }
        /// <summary>
        /// Wraps the reference white command (peak or 100%) with its own status text and the
        /// CalibrateRefWhite state. Everything else forwards to the wrapped command.
        /// </summary>
        private class WhiteCommands : IUnalignedComponent
        {
            public IGrayscaleSingleComponent Command { get; private set; }
            public WhiteCommands(IGrayscaleSingleComponent theCommand)
            {
                if (theCommand == null) throw new ArgumentNullException(nameof(theCommand));
                Command = theCommand;
            }

            public bool IsInitialized
            {
                get { return Command.IsInitialized; }
            }

            public void SetMeasuredState(CalDisplay display)
            {
                Command.SetMeasuredState(display);
            }

            public bool Completed
            {
                get { return Command.Completed; }
            }

            public string StatusMessage
            {
                get { return CalAppPlatform.Localizer.LOC("AUTOCAL_WHITE_ONLY"); }
            }

            public void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
            {
                channelsToUpdate = LuminanceTypes.All;
                var level = Command;

                // Acts only when currentLevel equals the wrapped level. Otherwise the values stay
                // as passed and All is reported.
                if (level.Level == currentLevel)
                {
                    level.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                }
            }

            public CommandState State
            {
                get { return CommandState.CalibrateRefWhite; }
            }


            /// <summary>
            /// Returns the wrapped command's level, whereas CurrentReadPositions forwards to the
            /// command's own read positions.
            /// </summary>
            public int[] GetReadPositions()
            {
                return new[] { this.Command.Level };
            }

            public IOptionsForIO Options => this.Command.Options;

            public bool CompletedSuccessfully
            {
                get
                {
                    return Command.CompletedSuccessfully;
                }
            }

            public int[] CurrentReadPositions()
            {
                return Command.CurrentReadPositions();
            }
        }

        /// <summary>
        /// Runs black in two stages at the 0% level: an optional luma-only command first, then the
        /// chromaticity command. The active stage switches as soon as the luma stage completes, so
        /// Completed becomes true only once the chromaticity stage finishes. Chromaticy must be
        /// assigned before any member is used.
        /// </summary>
        private class BlackCommands : IUnalignedComponent
        {
            private IGrayscaleSingleComponent _LumaOnlyFirst;
            private IGrayscaleSingleComponent _Chromaticy;

            /// <summary>
            /// Always the chromaticity command's level, even while the luma stage runs.
            /// </summary>
            public int Level
            {
                get { return Chromaticy.Level; }
            }
            public bool LumaSet
            {
                get
                {
                    // With no luma stage, black starts directly on the chromaticity command.
                    if (LumaOnlyFirst == null)
                    {
                        return true;
                    }
                    return LumaOnlyFirst.Completed;
                }
            }
            public IGrayscaleSingleComponent LumaOnlyFirst
            {
                get { return _LumaOnlyFirst; }
                set { _LumaOnlyFirst = value; }
            }
            public IGrayscaleSingleComponent Chromaticy
            {
                get { return _Chromaticy; }
                set { _Chromaticy = value; }
            }
            /// <summary>
            /// Picks the active stage; every forwarding member below goes through it.
            /// </summary>
            private IGrayscaleSingleComponent currentCommand
            {
                get
                {
                    if (LumaSet)
                    {
                        return Chromaticy;
                    }
                    return LumaOnlyFirst;
                }
            }
            public bool IsInitialized
            {
                get { return currentCommand.IsInitialized; }
            }
            public bool Completed
            {
                get { return currentCommand.Completed; }
            }

            public void SetMeasuredState(CalDisplay display)
            {
                currentCommand.SetMeasuredState(display);
            }

            /// <summary>
            /// Unlike the other wrappers, a level mismatch here throws ArgumentOutOfRangeException
            /// instead of leaving the values untouched.
            /// </summary>
            public void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
            {
                var level = currentCommand;
                if (level.Level == currentLevel)
                {
                    level.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                    return;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(currentLevel));
                }
            }

            public void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
            {
                // Same stage choice as currentCommand, but without a level check.
                if (LumaSet)
                {
                    Chromaticy.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                }
                else
                {
                    LumaOnlyFirst.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                }
            }

            public string StatusMessage
            {
                get { return Localizer.LOC("AUTOCAL_BLACK"); }
            }

            public CommandState State
            {
                get { return CommandState.CalibrateBlack; }
            }

            public IOptionsForIO Options => this.currentCommand.Options;

            public bool CompletedSuccessfully
            {
                get
                {
                    return currentCommand.CompletedSuccessfully;
                }
            }

            /// <summary>
            /// Reads at the active stage's level.
            /// </summary>
            public int[] CurrentReadPositions()
            {
                return new[] { currentCommand.Level };
            }
        }

        /// <summary>
        /// Groups several single-level commands into one rolling step. It counts as initialized,
        /// completed or successful only when every member does, and SetMeasuredState reaches each
        /// member in list order.
        /// </summary>
        private class GreyCommands : IUnalignedComponent
        {
            public CommandState State
            {
                get { return CommandState.CalibrateRolling; }
            }

            private List<IGrayscaleSingleComponent> Commands { get; set; }

            public bool IsAutomated { get { return true; } }
            public bool ChannelBottomedOut { get { return false; } }
            public IGrayscaleSingleComponent PreviousPoint { get { return null; } }

            public GreyCommands(List<IGrayscaleSingleComponent> theCommands)
            {
                // ToList copies the list, so later changes to the caller's list do not alter the
                // group.
                this.Commands = theCommands.ToList();
            }


            public bool IsInitialized
            {
                get { return Commands.All(command => command.IsInitialized); }
            }

            public void SetMeasuredState(CalDisplay display)
            {
                foreach (var command in Commands)
                {
                    command.SetMeasuredState(display);
                }
            }

            public bool Completed
            {
                get { return Commands.All(command => command.Completed); }
            }

            public string StatusMessage
            {
                // Labels come from the first and last commands in list order. An empty list makes
                // First throw here.
                get { return string.Format(CalAppPlatform.Localizer.LOC("AUTOCAL_GRAYSCALE_GRAY"), Commands.First().LevelLabel, Commands.Last().LevelLabel); }
            }

            public void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
            {
                channelsToUpdate = LuminanceTypes.All;

                // Only the first command at currentLevel is adjusted. An unknown level leaves the
                // values unchanged and reports All.
                var currentCommand = Commands.FirstOrDefault(command => command.Level == currentLevel);
                if (currentCommand != null)
                {
                    currentCommand.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                }
            }

            /// <summary>
            /// Options are taken from the first member only.
            /// </summary>
            public IOptionsForIO Options => this.Commands.First().Options;

            public bool CompletedSuccessfully
            {
                get
                {
                    return Commands.All(command => command.CompletedSuccessfully);
                }
            }

            public int[] CurrentReadPositions()
            {
                // One pattern index per member, in list order.
                return Commands.Select(command => command.DataPoint.PatternIndex).ToArray();
            }
        }

        /// <summary>
        /// Same aggregate behaviour as GreyCommands, for exactly two points kept in the order
        /// current then previous. The status message therefore names the current level first.
        /// </summary>
        private class CalibrationPair : IUnalignedComponent
        {
            public IGrayscaleSingleComponent PreviousPoint { get; protected set; }
            public IGrayscaleSingleComponent CurrentPoint { get; protected set; }
            public CommandState State
            {
                get { return CommandState.CalibrateRolling; }
            }

            private List<IGrayscaleSingleComponent> Commands { get; set; }
            public bool IsAutomated
            {
                get { return true; }
            }

            public bool ChannelBottomedOut
            {
                get
                {
                    return false;
                }
            }

            public CalibrationPair(IGrayscaleSingleComponent currentPoint, IGrayscaleSingleComponent previousPoint)
            {
                this.CurrentPoint = currentPoint;
                this.PreviousPoint = previousPoint;
                // This order decides which point's settings Options returns and which label
                // appears first.
                this.Commands = new List<IGrayscaleSingleComponent> { this.CurrentPoint, this.PreviousPoint };
            }


            public bool IsInitialized
            {
                get { return Commands.All(command => command.IsInitialized); }
            }

            public void SetMeasuredState(CalDisplay display)
            {
                foreach (var command in Commands)
                {
                    command.SetMeasuredState(display);
                }
            }

            public bool Completed
            {
                get { return Commands.All(command => command.Completed); }
            }

            public string StatusMessage
            {
                get { return string.Format(CalAppPlatform.Localizer.LOC("AUTOCAL_GRAYSCALE_GRAY"), Commands.First().LevelLabel, Commands.Last().LevelLabel); }
            }

            public void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
            {
                channelsToUpdate = LuminanceTypes.All;

                // Matches the current point before the previous one when both share a level.
                var currentCommand = Commands.FirstOrDefault(command => command.Level == currentLevel);
                if (currentCommand != null)
                {
                    currentCommand.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
                }
            }

            public IOptionsForIO Options => this.Commands.First().Options;

            public bool CompletedSuccessfully
            {
                get
                {
                    return Commands.All(command => command.CompletedSuccessfully);
                }
            }

            public int[] CurrentReadPositions()
            {
                return Commands.Select(command => command.DataPoint.PatternIndex).ToArray();
            }
        }

        /// <summary>
        /// Adds a phase tag and a level-addressed GetChange to the composable command contract that
        /// the white, black and rolling wrappers share.
        /// </summary>
        private interface IUnalignedComponent : IComposableCalibrationCommand
        {
            CommandState State { get; }
            void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate);
        }

        /// <summary>
        /// Phases in the order PopCurrentQueueItem moves through them. Black is skipped when no
        /// black command exists.
        /// </summary>
        private enum CommandState
        {
            CalibrateRefWhite,
            CalibrateBlack,
            CalibrateStraight,
            CalibrateRolling,
        }

        /// <summary>
        /// Splits the per-level commands into the white and black wrappers and the two queues.
        /// Points are sorted highest level first. Each consecutive step forms a rolling set of the
        /// new lower point plus up to two points above it, and every point except the white and
        /// black commands becomes a straight command.
        /// </summary>
        private void OrderCalibrateCommands(List<IGrayscaleSingleComponent> commands, IOptionsForIO optionInfo, GrayScaleDataSet dataSet, out Queue<IGrayscaleSingleComponent> straightCommands, out Queue<CalibrationInteractivePointSet> rollingCommands)
        {
            rollingCommands = new Queue<CalibrationInteractivePointSet>();
            straightCommands = new Queue<IGrayscaleSingleComponent>();

            var calibratePoints = new List<IGrayscaleSingleComponent>(commands);
            // Commands arrive highest level first, so this finds the highest level at or above
            // 100%.
            var whiteCommand = calibratePoints.FirstOrDefault((command) => command.Level >= bit_100_perc);
            var blackCommand = calibratePoints.FirstOrDefault((command) => command.Level == bit_0_perc);
            IGrayscaleSingleComponent peakCommand = null;
            // Peak is only preferred under video levels. Otherwise the highest point at or above
            // 100% is the white reference.
            if (this.Options.IsVideoLevels)
            {
                peakCommand = calibratePoints.FirstOrDefault((command) => command.Level == bit_Peak); //we want to calibrate peak first.
            }

            if (peakCommand != null)//we want to calibrate peak first if there is one.
            {
                WhiteCommand = new WhiteCommands(peakCommand);//save the command
                ReadsWhite = true;
            }
            else if (whiteCommand != null)
            {
                WhiteCommand = new WhiteCommands(whiteCommand);//save the command
                ReadsWhite = true;
            }
            // Black is calibrated only when measured black is not used and black is adjusted to
            // target. When it is calibrated, it stays in the rolling sets but is kept out of the
            // straight queue. In every other case the 0% point is removed here, so it joins
            // neither queue.
            if (!optionInfo.UseMeasuredBlack && optionInfo.AdjustBlackToTarget)//black MUST be calibrated.
            {
                if (blackCommand != null)
                {
                    BlackCommand = new BlackCommands();
                    // Only an exact SetGrayscalePoint (not a subclass) gets an extra luma-only
                    // adjustment at 0%, which runs first. That adjustment is appended to the
                    // caller's list but not to calibratePoints, so it never enters a queue.
                    if (blackCommand.GetType() == typeof(SetGrayscalePoint))
                    {
                        BlackCommand.LumaOnlyFirst = this.hwResponse.GetGSAdjustment(dataSet, bit_0_perc, double.NaN, LuminanceTypes.White, optionInfo, DeltaE_Threshold, DeltaE_Formula, this.Log, false);
                        if (BlackCommand.LumaOnlyFirst != null)
                        {
                            commands.Add(BlackCommand.LumaOnlyFirst);
                        }
                    }
                    // Under luminance priority, the chromaticity pass at black uses a DeltaE
                    // threshold of 0.
                    if (this.Options.GammaController.IsLuminancePriority)
                    {
                        blackCommand.UpdateDeltaE_Threshold(0);
                    }
                    BlackCommand.Chromaticy = blackCommand;
                    ReadsBlack = true;
                }
            }
            else
            {
                calibratePoints.Remove(blackCommand);
            }

            var reversedCalibratePoints = calibratePoints.OrderByDescending(command => command.Level).ToArray();




            // With one point or none, no sets or straight commands are built. Trace for levels
            // A>B>C>D: the loop enqueues the sets (B,A,none), (C,B,A) and (D,C,B), and offers A,
            // B, C and D to the straight queue in that order.
            if (reversedCalibratePoints.Length > 1)
            {
                //build up a few incomplete pairs, then let the functions roll.
                var nextPoint = (IGrayscaleSingleComponent)null;
                var nextNextPoint = (IGrayscaleSingleComponent)null;
                var currentPoint = reversedCalibratePoints[0];

                for (int i = 0; i < reversedCalibratePoints.Length; i++)
                {
                    // Shifts the window down one level. nextPoint is the point just visited, and
                    // nextNextPoint the one above it.
                    nextNextPoint = nextPoint;
                    nextPoint = currentPoint;
                    if (i + 1 < reversedCalibratePoints.Length)
                    {
                        currentPoint = reversedCalibratePoints[i + 1];
                        rollingCommands.Enqueue(new CalibrationInteractivePointSet(currentPoint, nextPoint, nextNextPoint, this.hwResponse, this.Options));
                    }
                    else
                    {
                        currentPoint = null;
                    }

                    // Straight commands are queued only when a white command exists, and never for
                    // the white or black command itself.
                    if (WhiteCommand != null && nextPoint != WhiteCommand.Command && nextPoint != blackCommand)
                    {
                        straightCommands.Enqueue(nextPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the reading to the current command and advances the state machine once that
        /// command reports completion.
        /// </summary>
        public override void SetMeasuredState(CalDisplay display)
        {
            CurrentCommand.SetMeasuredState(display);
            if (CurrentCommand.Completed)
            {
                PopCurrentQueueItem();
            }
        }

        public override bool Completed
        {
            get
            {
                return CurrentCommand.Completed;
            }
        }

        public override bool CompletedSuccessfully
        {
            get
            {
                return CurrentCommand.CompletedSuccessfully;
            }
        }

        /// <summary>
        /// Starts true so the first IO command is a 1D LUT reset. It is cleared on that first
        /// request and never set again.
        /// </summary>
        private bool needsReset = true;

        /// <summary>
        /// Chooses the IO command for the current step. It returns the reset once, then a
        /// white-point adjustment while the white wrapper is current. A single-level command
        /// outside the rolling phase gets the spline-driven command; everything else gets the
        /// unaligned grayscale command.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            if (needsReset)
            {
                needsReset = false;
                return new Reset_1D_LUTCommand();
            }
            else
            {
                if (CurrentCommand == WhiteCommand)
                {
                    return new AdjustWhitePointIOCommand(WhiteCommand.Command);
                }
                else if (CurrentState != CommandState.CalibrateRolling && ((ILutSplineSource)this).CurrentCommand != null)
                {
                    return new SetGrayscaleFromSpline_IOCommand(this);
                }
            }
            return new SetUnalignedGrayscaleIOCommand(this.Options.IsVideoLevels, this.Options.Is8Bit, this);
        }

        /// <summary>
        /// No reads are taken while the reset is pending.
        /// </summary>
        internal override int[] CurrentReadPositions()
        {
            if (needsReset)
            {
                return new int[0];
            }
            return CurrentCommand.CurrentReadPositions();
        }

        /// <summary>
        /// Null unless the current command is a single-level component. GetCurrentIOCommand uses
        /// this to decide whether to take the spline path.
        /// </summary>
        IGrayscaleSingleComponent ILutSplineSource.CurrentCommand
        {
            get { return CurrentCommand as IGrayscaleSingleComponent; }
        }
    }
}
