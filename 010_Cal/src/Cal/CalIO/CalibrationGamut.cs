/*
 * Runs gamut auto-calibration as display commands that a caller steps through by asking for read
 * positions, fetching the next IO command and reporting measurements back.
 * SinglePassMatrixGamutAutoCal first sends a CMS reset and then a single 3x3 matrix built from the
 * measured white, red, green and blue points. BaseGamutAutoCal builds a dictionary of per-node
 * gamut commands from an abstract factory called in its constructor, queues them, and advances the
 * queue each time the head command reports completion. FullGamutVirtualAutoCal fills that
 * dictionary from the display's CMS nodes, puts a CMS reset in front, and ends with a
 * finalize-matrix command, counting as complete only once Finalized is also true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// This command will send the required CMS matrix to support Vector/Matrix CMS gamut adjustment
    /// </summary>
    public class SinglePassMatrixGamutAutoCal : DisplayCommand
    {
        /// <summary>
        /// Measured points are captured once in the constructor; White, Red, Green and Blue feed
        /// both the read positions and the matrix calculation.
        /// </summary>
        protected MeasureDataPoint White;
        protected MeasureDataPoint Red;
        protected MeasureDataPoint Green;
        protected MeasureDataPoint Blue;
        protected MeasureDataPoint RefWhite;
        protected bool _IsInitialized = true;
        /// <summary>
        /// Set to true only when GetCurrentIOCommand hands out the matrix command, so Completed
        /// turns true on the second call, not after any measurement.
        /// </summary>
        private bool isComplete = false;

        public override DisplayCommandTypes DisplayCommandType
        {
            get { return DisplayCommandTypes.FullGamutCal; }
        }

        public SinglePassMatrixGamutAutoCal(GamutDataSet dataSet)
        {
            if (dataSet == null)
            {
                throw new ArgumentNullException(nameof(dataSet));
            }
            this.White = dataSet.GetSingleMeasure(CalAppPlatform.GamutColor.White);
            this.Red = dataSet.GetSingleMeasure(CalAppPlatform.GamutColor.Red);
            this.Green = dataSet.GetSingleMeasure(CalAppPlatform.GamutColor.Green);
            this.Blue = dataSet.GetSingleMeasure(CalAppPlatform.GamutColor.Blue);
            this.RefWhite = dataSet.GetSingleMeasure(CalAppPlatform.GamutColor.ReferenceWhite);
        }

        /// <summary>
        /// You can use this for testing in tests only!!!
        /// </summary>
        protected SinglePassMatrixGamutAutoCal() : base()
        {

        }

        public override bool Completed
        {
            get
            {
                return this.isComplete;
            }
        }

        public override bool CompletedSuccessfully
        {
            get
            {
                // Success is read from IsInitialized rather than from any measured result.
                return this.IsInitialized;
            }
        }

        internal override RunType RunType
        {
            get
            {
                return RunType.Gamut;
            }
        }

        /// <summary>
        /// Starts true; the first GetCurrentIOCommand call clears it and returns a CMS reset, so
        /// the sequence is always reset first, then matrix.
        /// </summary>
        private bool needsReset = true;

        internal override bool IsInitialized
        {
            get
            {
                // While the reset is still pending this reports initialized, so the caller can go
                // on to send the reset.
                if (this.needsReset)
                {
                    return true;
                }
                return this._IsInitialized;
            }
        }

        public override void SetMeasuredState(CalDisplay display)
        {
        }

        internal override int[] CurrentReadPositions()
        {
            // Nothing is read before the reset; after it, the four pattern indexes come back in
            // white, red, green, blue order.
            if (!needsReset)
            {
                _IsInitialized = true;
                return new int[] { White.PatternIndex, Red.PatternIndex, Green.PatternIndex, Blue.PatternIndex};
            }
            else
            {
                return new int[0];
            }
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            if (!needsReset)
            {
                var command = GenerateMatrix(this.White, this.Red, this.Green, this.Blue);
                isComplete = true;
                return new SetGamutMatrix(command);
            }
            else
            {
                this.needsReset = false;
                return new Reset_CMS_Command();
            }
        }

        /// <summary>
        /// Builds a temporary CalGamut from the measured primaries and converts each primary's
        /// target XnYnZn into that gamut's linear RGB; row 0 holds red's result, row 1 green's and
        /// row 2 blue's.
        /// </summary>
        private static double[,] GenerateMatrix(MeasureDataPoint white, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue)
        {
            //create temporary gamut calculator but with the actual values we have.
            using (CalGamut gamut = new CalGamut("tempGamut"))
            {
                // Primary luminance is stored relative to the measured white, e.g. a red Y of 42
                // with a white Y of 200 is stored as 0.21.
                gamut.Red.SetAll(red.x, red.y, red.Y / white.Y);
                gamut.Green.SetAll(green.x, green.y, green.Y / white.Y);
                gamut.Blue.SetAll(blue.x, blue.y, blue.Y / white.Y);

                // White sets only chromaticity; ProcessGamutUpdate runs after all four points are
                // set and before any conversion uses the gamut.
                gamut.White.SetAll(white.x, white.y);
                gamut.ProcessGamutUpdate();
                //report that new gamut in RGB space
                var correctedRed = Formulas.XYZtoRGB_(red.Target_XnYnZn, gamut);
                var correctedGreen = Formulas.XYZtoRGB_(green.Target_XnYnZn, gamut);
                var correctedBlue = Formulas.XYZtoRGB_(blue.Target_XnYnZn, gamut);
                // Each row is the linear RGB of one primary's target as seen through the measured
                // gamut.
                var RestoringMatrix = new double[,]{
                    { correctedRed.LinearRed, correctedRed.LinearGreen, correctedRed.LinearBlue},
                    { correctedGreen.LinearRed, correctedGreen.LinearGreen, correctedGreen.LinearBlue},
                    { correctedBlue.LinearRed, correctedBlue.LinearGreen, correctedBlue.LinearBlue}};
                return RestoringMatrix;
            }

        }
    }
    public abstract class BaseGamutAutoCal : DisplayCommand
    {
        protected readonly DisplayHardwareResponse DisplayResponse;
        private CalDataSet calData;
        protected readonly IOptions Options;
        /// <summary>
        /// Maps each command to its target point; it stays whole while ActiveCommands is drained,
        /// so CompletedSuccessfully can still check every command.
        /// </summary>
        private readonly Dictionary<IGamutSingleCommand, MeasureDataPoint> CalCommands;
        protected bool needsReset;

        protected abstract Dictionary<IGamutSingleCommand, MeasureDataPoint> CreateCalCommands();

        public double SatLevel { get; private set; }
        protected readonly double DeltaE_Threshold;
        protected readonly DeltaEFormulas DeltaE_Formula;


        private RunType _RunType = RunType.Gamut;

        /// <summary>
        /// satLevel is used only in GetGamutTarget to pick a saturation triplet for
        /// GamutSaturationRamps runs.
        /// </summary>
        public BaseGamutAutoCal(RunType gamutCalType, CalDataSet dataSet, DisplayHardwareResponse displayResponse, IOptions options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, double satLevel = 100)
        {
            if (dataSet == null)
            {
                throw new ArgumentNullException(nameof(dataSet));
            }
            // Only Gamut and GamutSaturationRamps are accepted, and the data set must be a
            // GamutDataSet or a GamutSaturationRampsDataSet; anything else throws
            // ArgumentOutOfRangeException.
            switch (gamutCalType)
            {
                case RunType.Gamut:
                case RunType.GamutSaturationRamps:
                    if (dataSet is GamutDataSet || dataSet is GamutSaturationRampsDataSet)
                    {
                        // These fields are assigned before CreateCalCommands because overrides
                        // read Options, DisplayResponse and RunType through GetGamutTarget; the
                        // override runs before the derived constructor's body.
                        this._RunType = gamutCalType;
                        this.SatLevel = satLevel;
                        this.Options = options;
                        this.DisplayResponse = displayResponse;
                        this.calData = dataSet;
                        this.DeltaE_Threshold = deltaE_Threshold;
                        this.DeltaE_Formula = deltaE_Formula;
                        CalCommands = this.CreateCalCommands();

                        // Queue order follows the dictionary's enumeration of its keys.
                        this.ActiveCommands = new Queue<IGamutSingleCommand>();
                        foreach (IGamutSingleCommand command in this.CalCommands.Keys)
                        {
                            this.ActiveCommands.Enqueue(command);
                        }
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(dataSet), "Dataset was of type " + dataSet.GetType());
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(gamutCalType), gamutCalType.ToString(), $"gamutCalType must be Gamut or GamutSaturation");
            }
        }

        protected MeasureDataPoint GetGamutTarget(CalAppPlatform.GamutColor color)
        {
            // A Gamut run looks the color up directly; otherwise the triplet whose
            // SaturationPercentLabel equals SatLevel (e.g. 100) is found and its colorspace index
            // selects the measure. If no triplet matches, fillSat is null and the call on it
            // throws NullReferenceException.
            if (this.RunType == RunType.Gamut)
            {
                return (this.calData as GamutDataSet).GetSingleMeasure(color);
            }
            else
            {
                GamutSaturationRampsDataSet data = (this.calData as GamutSaturationRampsDataSet);
                var fillSat = (this.Options.SaturationSource as BaseSaturationSource).GetTriplets(color, this.Options).Where(satLevel => satLevel.SaturationPercentLabel == this.SatLevel).FirstOrDefault();
                return data.GetSingleMeasureByColorspace(fillSat.GetColorspaceIndex());
            }
        }

        internal Queue<IGamutSingleCommand> ActiveCommands { get; private set; }



        public override DisplayCommandTypes DisplayCommandType
        {
            get { return DisplayCommandTypes.FullGamutCal; }
        }



        internal override RunType RunType
        {
            get
            {
                return _RunType;
            }
        }

        public override void SetMeasuredState(CalDisplay display)
        {
            // Measurements go to the head command, which is dequeued only once it reports
            // Completed, so one command can take several measure cycles.
            if (this.ActiveCommands.Count > 0)
            {
                this.ActiveCommands.Peek().SetMeasuredState(display);
                if (this.ActiveCommands.Peek().Completed)
                {
                    this.ActiveCommands.Dequeue();
                }
            }
        }

        public override string StatusMessage
        {
            get
            {
                // An empty string is returned once the queue is drained.
                if (this.ActiveCommands.Count > 0)
                {
                    return this.ActiveCommands.Peek().StatusMessage;
                }
                else
                {
                    return "";
                }
            }
            protected set { }
        }

        /// <summary>
        /// false if matrix still needs to be set.
        /// </summary>
        internal bool Finalized { get; set; }

        internal override bool IsInitialized
        {
            get
            {
                // Delegates to the head command; an empty queue counts as initialized.
                if (this.ActiveCommands.Count > 0)
                {
                    return this.ActiveCommands.Peek().IsInitialized;
                }
                else
                {
                    return true;
                }
            }
        }

        public override bool Completed
        {
            get
            {
                // True as soon as every queued command has been dequeued.
                return this.ActiveCommands.Count == 0;
            }
        }

        public override bool CompletedSuccessfully
        {
            get
            {
                // Checks CalCommands, not the queue, so dequeued commands still count; with no
                // commands at all, All returns true.
                return this.CalCommands.Keys.All(command => command.CompletedSuccessfully);
            }
        }

        /// <summary>
        /// Only the head command is wrapped; once drained, an empty array is sent.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            if (this.ActiveCommands.Count > 0)
            {
                return new SetFullGamut(new[] { this.ActiveCommands.Peek() });
            }
            else
            {
                return new SetFullGamut(new IGamutSingleCommand[0]);
            }
        }

        internal override int[] CurrentReadPositions()
        {
            if (this.ActiveCommands.Count > 0)
            {
                // One pattern index per step, that of the head command's data point.
                return new[] { this.ActiveCommands.Peek().DataPoint.PatternIndex };
            }
            return new int[0];
        }

    }
    public class FullGamutVirtualAutoCal : BaseGamutAutoCal
    {
        public FullGamutVirtualAutoCal(GamutDataSet dataSet, DisplayHardwareResponse displayResponse, IOptions options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula) : base(RunType.Gamut, dataSet, displayResponse, options, deltaE_Threshold, deltaE_Formula)
        {
            // Set after the base constructor has already run CreateCalCommands and filled the
            // queue.
            this.needsReset = true;
        }
        protected override Dictionary<IGamutSingleCommand, MeasureDataPoint> CreateCalCommands()
        {
            var gamut100 = Options.GamutCoordinates.White;

            var calCommands = new Dictionary<IGamutSingleCommand, MeasureDataPoint>();
            // Nodes whose target point is null, or for which the display returns no adjustment,
            // are left out of the dictionary.
            foreach (var node in DisplayResponse.CMS.AllNodes)
            {
                IGamutSingleCommand command = null;
                bool isChannelColor = (node.Color == CalAppPlatform.GamutColor.Red || node.Color == CalAppPlatform.GamutColor.Green || node.Color == CalAppPlatform.GamutColor.Blue);
                MeasureDataPoint dataPoint = this.GetGamutTarget(node.Color);
                if (dataPoint != null)
                {
                    command = DisplayResponse.GetGamutAdjustment(
                        dataPoint,
                        this.RunType,
                        node,
                        dataPoint.Target_x,
                        dataPoint.Target_y,
                        dataPoint.Target_Yn,
                        Options,
                        this.DeltaE_Threshold,
                        DeltaE_Formula,
                        Log
                        );

                    if (command != null)
                    {
                        // The description comes from a localized format string filled with
                        // Options.GamutLevel.
                        command.SetPointDescription(string.Format(CalAppPlatform.Localizer.LOC("AUTOCAL_GAMUT_POINT_LUM_DESC"), Options.GamutLevel));
                    }
                }

                if (command != null)
                {
                    // Dictionary.Add throws ArgumentException if an equal command key is already
                    // present.
                    calCommands.Add(command, dataPoint);
                }
            }

            return calCommands;
        }

        public override bool Completed
        {
            get
            {
                // Draining the queue is not enough; Finalized must also be true.
                return base.Completed && this.Finalized;
            }
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            // Call order: one CMS reset, then one virtual command per queued node while the queue
            // holds any, then the finalize-matrix command.
            if (this.needsReset)
            {
                this.needsReset = false;
                return new Reset_CMS_Command();
            }
            else if (!base.Completed)
            {
                if (this.ActiveCommands.Count > 0)
                {
                    return new SetFullGamutVirtual(new[] { this.ActiveCommands.Peek() });
                }
                else
                {
                    return new SetFullGamutVirtual(new IGamutSingleCommand[0]);
                }
            }
            else
            {
                // Returned on every call after the queue drains, until Finalized makes Completed
                // true; this method never sets Finalized itself.
                return new SetFullGamutFinalizeMatrix(this);
            }
        }
    }
}
