/*
 * Runs a full grayscale calibration as a queue of per-level adjustment commands built from the
 * active grayscale LUT, and exposes the corrections in progress as red, green, blue and luma
 * splines through ILutSplineSource. The constructor creates one adjustment per LUT point, from the
 * highest bit level down. OrderCalibrateCommands then puts white (or the peak point) first,
 * followed by optional black handling, extra points near 50, 25 and 75 percent, and then the
 * remaining levels from high to low. Each SetMeasuredState call forwards the reading to the
 * current command, and once that command completes, PopCurrentQueueItem advances the queue, folds
 * its result into the overall success and refreshes the status text. GetCurrentIOCommand first
 * returns a 1D LUT reset and afterwards returns an IO command built on this object, whose
 * GetChange asks the current command for new LUT values and rebuilds the splines from every level
 * visited so far.
 */
using CalAppPlatform;
using CalBinding;
using CalWinCOM;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{

    public class GrayscaleFull_Standard_Cal : DisplayCommand, ILutSplineSource
    {
        /// <summary>
        /// Bit codes for 0, 100, 50, 25 and 75 percent stimulus, computed once in the constructor
        /// from the bit depth and the video-level setting; bit_Peak is the maximum code for the bit
        /// depth.
        /// </summary>
        private readonly int bit_0_perc;
        private readonly int bit_100_perc;
        private readonly int bit_50_perc;
        private readonly int bit_25_perc;
        private readonly int bit_75_perc;
        private readonly int bit_Peak;
        /// <summary>
        /// Supplies the active LUT, the display and the factory (GetGSAdjustment) that creates
        /// every per-level command.
        /// </summary>
        private readonly DisplayHardwareResponse hwResponse;
        private readonly IGammaFormula gammaForumula;
        private readonly IOptionsForIO Options;

        private readonly bool Is8Bit;
        private readonly bool IsVideoLevels;
        private readonly double DeltaE_Threshold;
        private readonly DeltaEFormulas DeltaE_Formula;
        /// <summary>
        /// True only when the active LUT has a point at the peak code and video levels are on; it
        /// is passed to most GetGSAdjustment calls and decides whether the data set uses peak as
        /// its reference.
        /// </summary>
        private readonly bool doesSuperWhite;
        /// <summary>
        /// Number of commands queued after ordering, fixed in the constructor; it is the
        /// denominator of the progress count in the status message.
        /// </summary>
        private readonly int maxPointCount;



        /// <summary>
        /// Set only by PopCurrentQueueItem, when it finds the queue empty.
        /// </summary>
        internal bool _Completed = false;

        /// <summary>
        /// All four splines stay null until GetChange has at least two knot levels;
        /// PopCurrentQueueItem pre-writes the display only when all four exist.
        /// </summary>
        public IInterpolation RedSpline { get; private set; }
        public IInterpolation GreenSpline { get; private set; }
        public IInterpolation BlueSpline { get; private set; }
        public IInterpolation LumaSpline { get; private set; }

        /// <summary>
        /// Commands in LUT order, highest level first; CommandOrder is the order in which they
        /// actually run and can also hold extra commands that are not in this list.
        /// </summary>
        List<IGrayscaleSingleComponent> CalibrateCommands = new List<IGrayscaleSingleComponent>();
        Queue<IGrayscaleSingleComponent> CommandOrder = new Queue<IGrayscaleSingleComponent>();
        public IGrayscaleSingleComponent CurrentCommand { get; private set; }
        /// <summary>
        /// Distinct levels already dequeued, including the current one, kept sorted ascending so
        /// GetChange can use them directly as spline x-values.
        /// </summary>
        List<int> CompletedAndCurrentLevel = new List<int>();

        /// <summary>
        /// Starts true so that the first GetCurrentIOCommand returns a LUT reset; until then
        /// IsInitialized reports true.
        /// </summary>
        protected bool needsReset = true;

        /// <summary>
        /// Starts true and is ANDed with each finished command's CompletedSuccessfully, so a single
        /// failed level makes the whole run unsuccessful.
        /// </summary>
        private bool _CompletedSuccessfully = true;
        /// <summary>
        /// The LUT that was active at construction; GetChange reads it for every level other than
        /// the one currently being adjusted.
        /// </summary>
        public GrayscaleLUT CurrentLut { get; private set; }

        // For serialize and deserialize
        private GrayscaleFull_Standard_Cal()
        {

        }

        public GrayscaleFull_Standard_Cal(DisplayHardwareResponse hwResponse, GrayScaleDataSet dataSet, IOptionsForIO optionInfo, double deltaE_Threshold, DeltaEFormulas deltaE_Formula)
        {
            this.Options = optionInfo;
            this.Is8Bit = optionInfo.Is8Bit;
            this.IsVideoLevels = optionInfo.IsVideoLevels;
            this.hwResponse = hwResponse;
            this.gammaForumula = optionInfo.GammaController;
            this.CurrentLut = hwResponse.ActiveGrayscaleLUT;
            this.DeltaE_Threshold = deltaE_Threshold;
            this.DeltaE_Formula = deltaE_Formula;

            bit_0_perc = Utility.GetBitFromPercent(0, this.Is8Bit, this.IsVideoLevels);
            bit_100_perc = Utility.GetBitFromPercent(100, this.Is8Bit, this.IsVideoLevels);
            bit_50_perc = Utility.GetBitFromPercent(50, this.Is8Bit, this.IsVideoLevels);
            bit_25_perc = Utility.GetBitFromPercent(25, this.Is8Bit, this.IsVideoLevels);
            bit_75_perc = Utility.GetBitFromPercent(75, this.Is8Bit, this.IsVideoLevels);
            bit_Peak = Utility.GetMaxBit(this.Is8Bit);


            // Highest bit index that has an active point. Super-white handling applies only when
            // this reaches the peak code and video levels are in use.
            var maxBit = hwResponse.ActiveGrayscaleLUT.ActiveLUTPoints.GetActiveBitIndexes().Max<int>();
            this.doesSuperWhite = (maxBit == bit_Peak && this.IsVideoLevels);

            // The peak becomes the colour-space reference only when super-white is possible and
            // the options request measured white; in every other case the flag is explicitly
            // cleared.
            if (doesSuperWhite && this.Options.UseMeasuredWhite)
            {
                dataSet.ColorSpace.UsesPeakAsReference = true;
            }
            else
            {
                dataSet.ColorSpace.UsesPeakAsReference = false;
            }

            // Because the loop runs from the highest level down, each command's PreviousDataPoint
            // is the data point of the next higher level that produced a command. Levels for which
            // GetGSAdjustment returns null are skipped without breaking this chain.
            IGrayscaleSingleComponent previousCommand = null;

            foreach (GrayscaleLUTPoint point in new List<GrayscaleLUTPoint>(hwResponse.ActiveGrayscaleLUT.LUT.Values).OrderByDescending<GrayscaleLUTPoint, int>((point) => point.BitLevel).ToList<GrayscaleLUTPoint>())
            {

                int bLevel = point.BitLevel;
                var cmd = hwResponse.GetGSAdjustment(dataSet, bLevel, double.NaN, LuminanceTypes.All, optionInfo, DeltaE_Threshold, DeltaE_Formula, Log, doesSuperWhite);
                if (cmd != null)
                {
                    if (previousCommand != null)
                    {
                        cmd.PreviousDataPoint = previousCommand.DataPoint;
                    }
                    CalibrateCommands.Add(cmd);
                    previousCommand = cmd;
                }

            }

            // maxPointCount is taken after ordering, so it also counts the extra 50/25/75 and
            // black adjustments added there.
            this.CommandOrder = OrderCalibrateCommands(CalibrateCommands, dataSet, optionInfo);
            maxPointCount = CommandOrder.Count;

            // These assignments replace any ReadsBlack or ReadsWhite value set inside
            // OrderCalibrateCommands, so the result depends only on whether a queued command sits
            // exactly at the 0 or 100 percent code.
            this.ReadsBlack = CommandOrder.Any<IGrayscaleSingleComponent>((levelCommand) => levelCommand.Level == bit_0_perc);
            this.ReadsWhite = CommandOrder.Any<IGrayscaleSingleComponent>((levelCommand) => levelCommand.Level == bit_100_perc);

            // Dequeues the first command so that CurrentCommand is set before the first
            // measurement arrives.
            this.PopCurrentQueueItem();
        }

        /// <summary>
        /// Records the outgoing command's result and then either dequeues the next command or, when
        /// the queue is empty, marks the whole run completed. In both cases the status message is
        /// rebuilt from the current command.
        /// </summary>
        private void PopCurrentQueueItem()
        {
            if (this.CommandOrder.Count > 0)
            {
                if (this.CurrentCommand != null)
                {
                    // The result is taken before CurrentCommand is replaced; CompletedSuccessfully
                    // returns _CompletedSuccessfully, so this accumulates an AND across all
                    // commands.
                    this._CompletedSuccessfully = this.CurrentCommand.CompletedSuccessfully && this.CompletedSuccessfully;
                }
                this.CurrentCommand = this.CommandOrder.Dequeue();

                // The same level can be queued twice (for example a 50 percent extra adjustment
                // and the original command at that level), so the list is kept distinct and then
                // re-sorted.
                if (!this.CompletedAndCurrentLevel.Contains(this.CurrentCommand.Level))
                {
                    this.CompletedAndCurrentLevel.Add(this.CurrentCommand.Level);
                }
                this.CompletedAndCurrentLevel.Sort();

                // Set ENC splines
                if (this.RedSpline != null && this.BlueSpline != null && this.GreenSpline != null && this.LumaSpline != null &&
                    hwResponse.Display.CacheSplineWrites)
                {
                    // When the display caches spline writes, the new level is pre-set to the
                    // splines' current estimate at that level before any measurement is taken
                    // there.
                    var level = (this.CurrentCommand as IDisplayLevelCommand).Level;

                    hwResponse.Display.SetRGB(level, this.RedSpline.Interpolate(level), this.GreenSpline.Interpolate(level),
                        this.BlueSpline.Interpolate(level), false, true);
                    hwResponse.Display.SetGamma(level, this.LumaSpline.Interpolate(level), true);
                }
            }
            else
            {
                if (this.CurrentCommand != null)
                {
                    this._CompletedSuccessfully = this.CurrentCommand.CompletedSuccessfully && this.CompletedSuccessfully;
                }
                _Completed = true;
            }

            // Counts commands dequeued so far. For example, with 12 queued at construction, 9
            // still waiting gives "3 of 12".
            var currentProgress = maxPointCount - this.CommandOrder.Count;
            // Placeholder {0} is a newline, so the message has two lines: the current command's
            // status with the point count, then the display-points label with the data points'
            // name or the localized "none".
            this.StatusMessage = string.Format("{1}, {2} of {3} {4}{0}{5}: {6}",
                Environment.NewLine,
                this.CurrentCommand.StatusMessage,
                currentProgress,
                maxPointCount,
                Localizer.LOC("AUTOCAL_POINTS"),
                Localizer.LOC("DISPLAY_POINTS"),
                hwResponse.DataPoints != null ? hwResponse.DataPoints.Name : Localizer.LOC("NONE")
                );

        }

        public override DisplayCommandTypes DisplayCommandType => DisplayCommandTypes.FullGrayscaleCal;

        internal override RunType RunType => RunType.GrayScale;

        /// <summary>
        /// Reports true while there is no current command or a reset is still pending; otherwise it
        /// defers to the current command.
        /// </summary>
        internal override bool IsInitialized => this.CurrentCommand == null || needsReset || this.CurrentCommand.IsInitialized;

        public override void SetMeasuredState(Cal.CalIO.CalDisplay display)
        {
            this.CurrentCommand.SetMeasuredState(display);

            // don't set for intializing, only for actual points
            if (this.CurrentCommand.Completed)
            {
                // Advancing here means the next command is dequeued only after the current one has
                // consumed its final measurement.
                this.PopCurrentQueueItem();
            }
        }

        public bool ChannelBottomedOut => this.CurrentCommand != null && this.CurrentCommand.ChannelBottomedOut;

        public GrayscaleLUTPoint PreviousPoint
        {
            get
            {
                if (this.CurrentCommand != null)
                {
                    return this.CurrentCommand.PreviousLUT_Point;
                }

                return null;
            }
        }

        /// <summary>
        /// Lets the current command adjust the four LUT values, then rebuilds all four splines
        /// through every visited level. The current level uses the values just returned, and every
        /// other level uses CurrentLut, so the splines include the pending change.
        /// </summary>
        public void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {

            if (this.CurrentCommand != null)
            {
                this.CurrentCommand.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);

                var level = this.CurrentCommand.Level;

                List<double> splineLevels = new List<double>();
                List<double> reds = new List<double>();
                List<double> greens = new List<double>();
                List<double> blues = new List<double>();
                List<double> lumas = new List<double>();

                // Until the 0 percent level has been visited, an extra knot is placed at
                // bit_0_perc so the splines reach the bottom of the range.
                if (!this.CompletedAndCurrentLevel.Contains(bit_0_perc) && level != bit_0_perc)
                {
                    splineLevels.Add(bit_0_perc);
                    // A ramp LUT anchors the bottom at zero; otherwise the anchor copies the
                    // lowest visited level's values.
                    if (this.CurrentLut.IsRampLUT)
                    {
                        reds.Add(0);
                        greens.Add(0);
                        blues.Add(0);
                        lumas.Add(0);
                    }
                    else
                    {
                        var min = this.CompletedAndCurrentLevel.Min();
                        // If the lowest visited level is the one being adjusted, its new values
                        // are used, because CurrentLut still holds the old ones. For example, with
                        // visited levels 128 and 235 while adjusting 235, the anchor takes
                        // LUT[128]; while adjusting 128, it takes the new values.
                        if (level == min) // the current level is the lowest level
                        {
                            reds.Add(redLutVal);
                            greens.Add(greenLutVal);
                            blues.Add(blueLutVal);
                            lumas.Add(gammaLutVal);
                        }
                        else
                        {
                            reds.Add(this.CurrentLut.LUT[min].Red);
                            greens.Add(this.CurrentLut.LUT[min].Green);
                            blues.Add(this.CurrentLut.LUT[min].Blue);
                            lumas.Add(this.CurrentLut.LUT[min].Luma);
                        }

                    }

                }

                // Indexing CurrentLut.LUT by each visited level requires every queued level to
                // exist as a LUT key.
                foreach (var completedOrCurrentLevel in this.CompletedAndCurrentLevel)
                {

                    if (level == completedOrCurrentLevel)
                    {
                        splineLevels.Add(level);
                        reds.Add(redLutVal);
                        greens.Add(greenLutVal);
                        blues.Add(blueLutVal);
                        lumas.Add(gammaLutVal);
                    }
                    else
                    {
                        splineLevels.Add(completedOrCurrentLevel);
                        reds.Add(this.CurrentLut.LUT[completedOrCurrentLevel].Red);
                        greens.Add(this.CurrentLut.LUT[completedOrCurrentLevel].Green);
                        blues.Add(this.CurrentLut.LUT[completedOrCurrentLevel].Blue);
                        lumas.Add(this.CurrentLut.LUT[completedOrCurrentLevel].Luma);
                    }
                }

                // Five or more knots give an Akima spline, two to four give a linear one, and with
                // a single knot the previous splines are kept. For example, white plus 50 percent
                // plus the 0 percent anchor makes three knots, so the splines are linear.
                if (splineLevels.Count >= 5) // needs at least 5 levels for akima spline
                {
                    this.RedSpline = CubicSpline.InterpolateAkima(splineLevels.ToArray(), reds.ToArray());
                    this.GreenSpline = CubicSpline.InterpolateAkima(splineLevels.ToArray(), greens.ToArray());
                    this.BlueSpline = CubicSpline.InterpolateAkima(splineLevels.ToArray(), blues.ToArray());
                    this.LumaSpline = CubicSpline.InterpolateAkima(splineLevels.ToArray(), lumas.ToArray());
                }
                else if (splineLevels.Count >= 2)
                {
                    this.RedSpline = LinearSpline.Interpolate(splineLevels.ToArray(), reds.ToArray());
                    this.GreenSpline = LinearSpline.Interpolate(splineLevels.ToArray(), greens.ToArray());
                    this.BlueSpline = LinearSpline.Interpolate(splineLevels.ToArray(), blues.ToArray());
                    this.LumaSpline = LinearSpline.Interpolate(splineLevels.ToArray(), lumas.ToArray());
                }

            }
            else
            {
                // With no current command the values are returned unchanged and all channels are
                // flagged.
                channelsToUpdate = LuminanceTypes.All;
            }


        }

        public int Level => (this.CurrentCommand as IDisplayLevelCommand).Level;
        public string LevelLabel => (this.CurrentCommand as IDisplayLevelCommand).LevelLabel;

        /// <summary>
        /// Builds the run order from the per-level commands. With two or fewer commands the input
        /// order is kept as is. Otherwise white or peak comes first, then an optional black fix,
        /// then new adjustments near 50, 25 and 75 percent, then every remaining command from the
        /// highest level down.
        /// </summary>
        private Queue<IGrayscaleSingleComponent> OrderCalibrateCommands(List<IGrayscaleSingleComponent> commands, GrayScaleDataSet dataSet, IOptionsForIO optionInfo)
        {
            Queue<IGrayscaleSingleComponent> newOrder = new Queue<IGrayscaleSingleComponent>();

            var listToWorkOn = new List<IGrayscaleSingleComponent>(commands);
            if (listToWorkOn.Count > 2)
            {

                var white = listToWorkOn.FirstOrDefault<IGrayscaleSingleComponent>((command) => command.Level == bit_100_perc);
                var black = listToWorkOn.FirstOrDefault<IGrayscaleSingleComponent>((command) => command.Level == bit_0_perc);

                IGrayscaleSingleComponent whiteAbove = null;

                // The peak point is looked for only with video levels; when it exists it takes
                // white's place at the head of the queue, and the 100 percent command stays in the
                // list to run later.
                if (Options.IsVideoLevels)
                {
                    whiteAbove = listToWorkOn.FirstOrDefault<IGrayscaleSingleComponent>((command) => command.Level == bit_Peak);
                }

                if (whiteAbove != null)
                {
                    RemoveAndEnque(listToWorkOn, newOrder, whiteAbove);
                    this.ReadsWhite = true;
                }
                else if (white != null)
                {
                    RemoveAndEnque(listToWorkOn, newOrder, white);
                    this.ReadsWhite = true;
                }

                // When black is adjusted to target instead of measured, a white-luminance
                // adjustment at 0 percent is queued right after white (only when black is a
                // SetGrayscalePoint), and black stays in the list. Under luminance-priority gamma,
                // black's DeltaE threshold is also set to 0. Otherwise black is dropped from the
                // run entirely.
                if (!optionInfo.UseMeasuredBlack && optionInfo.AdjustBlackToTarget)
                {
                    if (black != null)
                    {

                        if (black.GetType() == typeof(SetGrayscalePoint))
                        {
                            var blackFix = hwResponse.GetGSAdjustment(dataSet, bit_0_perc, Double.NaN, LuminanceTypes.White, optionInfo, DeltaE_Threshold, DeltaE_Formula, Log, false);
                            if (blackFix != null)
                            {
                                newOrder.Enqueue(blackFix);
                            }
                        }

                        if (Options.GammaController.IsLuminancePriority)
                        {
                            black.UpdateDeltaE_Threshold(0.0);
                        }

                        this.ReadsBlack = true;
                    }
                }
                else
                {
                    if (black != null)
                    {
                        listToWorkOn.Remove(black);
                    }
                }

                listToWorkOn = listToWorkOn.OrderByDescending<IGrayscaleSingleComponent,int>((command) => command.Level).ToList<IGrayscaleSingleComponent>();


                // The 50, 25 and 75 percent entries are newly created commands at the RedIndex of
                // the closest remaining command; those source commands are not removed and still
                // run later in descending order.
                var nextClosest = GetClosestCommand(listToWorkOn, this.bit_50_perc, false);
                var fiftyAdjust = hwResponse.GetGSAdjustment(dataSet, nextClosest.DataPoint.RedIndex, Double.NaN, LuminanceTypes.All, optionInfo, DeltaE_Threshold, DeltaE_Formula, Log, doesSuperWhite);
                newOrder.Enqueue(fiftyAdjust);


                var aboveTwentyFive = GetClosestCommand(listToWorkOn, this.bit_25_perc, false);
                var twentyFiveAdjust = hwResponse.GetGSAdjustment(dataSet, aboveTwentyFive.DataPoint.RedIndex, Double.NaN, LuminanceTypes.All, optionInfo, DeltaE_Threshold, DeltaE_Formula, Log, doesSuperWhite);

                // The 25 percent adjustment is queued only if it maps to a different colour-space
                // index than the 50 percent one; the 75 percent adjustment is queued only if its
                // index differs from both, so no target point is queued twice.
                if (fiftyAdjust.ColorspaceIndex != twentyFiveAdjust.ColorspaceIndex)
                {
                    newOrder.Enqueue(twentyFiveAdjust);
                }


                var aboveSeveentyFive = GetClosestCommand(listToWorkOn, this.bit_75_perc, true);
                var seventyFiveAdjust = hwResponse.GetGSAdjustment(dataSet, aboveSeveentyFive.DataPoint.RedIndex, Double.NaN, LuminanceTypes.All, optionInfo, DeltaE_Threshold, DeltaE_Formula, Log, doesSuperWhite);

                if (seventyFiveAdjust.ColorspaceIndex != twentyFiveAdjust.ColorspaceIndex &&
                    fiftyAdjust.ColorspaceIndex != seventyFiveAdjust.ColorspaceIndex)
                {
                    newOrder.Enqueue(seventyFiveAdjust);
                }

                // listToWorkOn is sorted descending, so taking index 0 each time appends the
                // remaining commands from the highest level to the lowest.
                while (listToWorkOn.Count > 0)
                {
                    RemoveAndEnque(listToWorkOn, newOrder, listToWorkOn[0]);
                }



            }
            else
            {
                foreach (var command in listToWorkOn)
                {
                    newOrder.Enqueue(command);
                }
            }


            return newOrder;

        }

        /// <summary>
        /// Enqueues the command only if it was actually removed from the list, so this helper never
        /// enqueues the same command twice or adds a null.
        /// </summary>
        private void RemoveAndEnque(List<IGrayscaleSingleComponent> containgList, Queue<IGrayscaleSingleComponent> queue, IGrayscaleSingleComponent command)
        {
            if (command != null && containgList.Remove(command))
            {
                queue.Enqueue(command);
            }
        }

        /// <summary>
        /// Returns the command whose level is nearest bitLevel, breaking ties toward the lower
        /// level, or toward the higher one when equidistantReturnsHigher is true. For example, with
        /// a target of 128 and levels 120 and 136, it returns 120 normally and 136 with the flag
        /// set. A one-item list is returned whatever its distance, and an empty list gives null.
        /// </summary>
        private IGrayscaleSingleComponent GetClosestCommand(List<IGrayscaleSingleComponent> commandList, int bitLevel, bool equidistantReturnsHigher)
        {
            if (commandList.Count == 0)
            {
                return null;
            }

            if (commandList.Count == 1)
            {
                return commandList[0];
            }

            IGrayscaleSingleComponent command;

            if (!equidistantReturnsHigher)
            {
                command = commandList.OrderBy<IGrayscaleSingleComponent,int>((c) => Math.Abs(bitLevel - c.Level)).ThenBy<IGrayscaleSingleComponent,int>((c) => c.Level).FirstOrDefault();
            }
            else
            {
                command = commandList.OrderBy<IGrayscaleSingleComponent,int>((c) => Math.Abs(bitLevel - c.Level)).ThenByDescending<IGrayscaleSingleComponent,int>((c) => c.Level).FirstOrDefault();
            }

            return command;
        }

        internal override int[] CurrentReadPositions()
        {

            // Only one pattern is read per step: the current command's data point.
            return new int[] { this.CurrentCommand.DataPoint.PatternIndex };

        }

        public override bool Completed => _Completed;

        public override bool CompletedSuccessfully => _CompletedSuccessfully;

        /// <summary>
        /// Clears needsReset on the first call so that exactly one LUT reset is issued before the
        /// spline-driven writes begin.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            if (this.needsReset)
            {
                this.needsReset = false;
                return new Reset_1D_LUTCommand();
            }
            return new SetGrayscaleFromSpline_IOCommand(this);
        }
    }

}
