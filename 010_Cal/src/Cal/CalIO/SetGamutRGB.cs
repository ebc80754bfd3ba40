/*
 * Drives one gamut calibration point toward its target by adjusting the red, green and blue
 * channel controls, and maps a gamut color to its node in a control set. On each measurement pass,
 * DoSetMeasuredState reads the display's current RGB for the point's color. For each channel it
 * records a step pairing that value with the measured and target linear RGB, both converted
 * through the options' gamut coordinates. GetChange turns the same measured and target values into
 * the next channel values. GetTargetXYZ recomputes the target on every call, holding stuck
 * channels at their current level and spreading the remaining luminance over the free ones, so
 * SetLastData and GetChange both see the adjusted target. The command stops when no channel is
 * active and succeeds only if all three channels report success.
 */
using System;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class SetGamutRGB : DisplayStepCommand, IGamutRGBSingle
    {
        // value measured by a colorimeter that is considered black 
        private const double almostZero = 0.00001;

        /// <summary>
        /// Gamut color this point adjusts; returned by CommandColor, used in the name and status
        /// text, and in matrix mode used to disable the channel of the same color.
        /// </summary>
        private readonly GamutColor adjustmentColor;

        /// <summary>
        /// One control per output channel; each collects the scale steps recorded on measurement
        /// and reports Active, Successful and CurrentMode, which decide stopping, success and
        /// retargeting.
        /// </summary>
        protected readonly RGB_ChannelControl redControls;
        protected readonly RGB_ChannelControl greenControls;
        protected readonly RGB_ChannelControl blueControls;

        public string Name { get; protected set; }

        /// <summary>
        /// True when at least two of the data point's linear components are below almostZero,
        /// meaning the point is a single pure primary.
        /// </summary>
        protected bool is_Primary;

        public RunType GamutRunType { get; private set; }

        /// <summary>
        /// When true, the constructor disables the channel whose color equals the adjustment color
        /// instead of adding it to the point log.
        /// </summary>
        protected bool isMatrix = true;
        /// <summary>
        /// Starts true and is cleared by the first GetChange call.
        /// </summary>
        protected bool firstChange = true;
        /// <summary>
        /// Guards the SetPredicted calls so they happen only the first time GetTargetXYZ takes a
        /// bottomed-out branch; nothing in this class sets it back to false.
        /// </summary>
        private bool hasReset = false;

        private int minMaxClearCount;

        double lastR = double.NaN, lastG = double.NaN, lastB = double.NaN;

        /// <summary>
        /// Set by GetTargetXYZ when any channel's target was replaced by its current value; it
        /// gates the retarget log lines.
        /// </summary>
        protected bool modifiedTargets = false;
        private bool updateOnMinMax = true;
        /// <summary>
        /// Loop count on which retarget lines were last written, passed to each write call; -1
        /// before any are written.
        /// </summary>
        private int writtenOnLoop = -1;

        public SetGamutRGB(MeasureDataPoint dataPoint, RunType gamutRunType, GamutColor adjustmentColor, IAutomatiableControlDescription controlDescription, bool isMatrix, IOptionsForIO optionInfo, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            this.isMatrix = isMatrix;
            this.GamutRunType = gamutRunType;
            // Enum name plus the stimulus percent with at most one decimal; for example, Red at
            // 0.5 gives "Red50" and at 0.125 gives "Red12.5".
            this.Name = adjustmentColor.ToString() + (dataPoint.StimulusPercent * 100).ToString("0.#");

            // Each control gets its channel, the point's color, that channel's index from the data
            // point cast to int, and that channel's stimulus percent.
            redControls = new RGB_ChannelControl(LuminanceTypes.Red, adjustmentColor, (int)dataPoint.RedIndex, dataPoint.Red_StimulusPercent, controlDescription);
            greenControls = new RGB_ChannelControl(LuminanceTypes.Green, adjustmentColor, (int)dataPoint.GreenIndex, dataPoint.Green_StimulusPercent, controlDescription);
            blueControls = new RGB_ChannelControl(LuminanceTypes.Blue, adjustmentColor, (int)dataPoint.BlueIndex, dataPoint.Blue_StimulusPercent, controlDescription);

            // In matrix mode the channel matching the adjustment color is switched off through
            // SetHardwareSupport(false) and kept out of the point log; a color such as Cyan
            // matches none of the three tests, so all three channels are logged.
            if (isMatrix && adjustmentColor == GamutColor.Red) { redControls.SetHardwareSupport(false); }
            else { PointLog.AddChannel(redControls); }

            if (isMatrix && adjustmentColor == GamutColor.Green) { greenControls.SetHardwareSupport(false); }
            else { PointLog.AddChannel(greenControls); }

            if (isMatrix && adjustmentColor == GamutColor.Blue) { blueControls.SetHardwareSupport(false); }
            else { PointLog.AddChannel(blueControls); }

            this.adjustmentColor = adjustmentColor;

            //if this is the primary for its color it get's special attention.
            //need all the other channels to be zero
            double Test_Linear_Red = dataPoint.Linear_Red;
            double Test_Linear_Green = dataPoint.Linear_Green;
            double Test_Linear_Blue = dataPoint.Linear_Blue;

            // Example: linear values (0.8, 0.000001, 0.000002) have green and blue under 0.00001,
            // so the point counts as primary; (0.8, 0.5, 0) does not, because only one component
            // is below the threshold.
            is_Primary = ((Test_Linear_Red < almostZero && Test_Linear_Green < almostZero) ||
                (Test_Linear_Red < almostZero && Test_Linear_Blue < almostZero) ||
                (Test_Linear_Blue < almostZero && Test_Linear_Green < almostZero));

            // The status text is the localized gamut-point format with the localized color name
            // inserted.
            string Color_TypeStr = Localizer.LOC(adjustmentColor.ToString());
            this.StatusMessage = string.Format(Localizer.LOC("AUTOCAL_GAMUT_POINT"), Color_TypeStr);
        }

        /// <summary>
        /// Rebuilds the base status text before appending, so repeated calls replace the
        /// description instead of stacking descriptions.
        /// </summary>
        public void SetPointDescription(string description)
        {
            string Color_TypeStr = Localizer.LOC(adjustmentColor.ToString());
            this.StatusMessage = string.Format(Localizer.LOC("AUTOCAL_GAMUT_POINT"), Color_TypeStr);
            this.StatusMessage += ", " + description;
        }

        public CMS_CommandType CommandControlType
        {
            get
            {
                return CMS_CommandType.RGB;
            }
        }

        /// <summary>
        /// Stopping needs all three channels inactive, while success needs all three Successful, so
        /// a stopped command can still be unsuccessful.
        /// </summary>
        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            //Only allow 1 channel to get worse, and stop only when every channel is done
            bool stop = !this.redControls.Active && !blueControls.Active && !greenControls.Active;
            successfully = (redControls.Successful && greenControls.Successful && blueControls.Successful);

            return stop;
        }

        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            // Placeholder {6}, the completion reason, appears right after the name, followed by
            // success, loop count and one status line per channel.
            string TempStr = string.Format("\n{0} RGB Gamut Point - {6}, Successful: {1}, Loops: {2}\n{3}\n{4}\n{5}\n",
                    this.Name,
                    this.CompletedSuccessfully.ToString(),
                    loopNum,
                    this.redControls.CurrentStatusMessage(),
                    this.greenControls.CurrentStatusMessage(),
                    this.blueControls.CurrentStatusMessage(),
                    completedReason);
            AppLogger.LogMessage(LoggingCategory.Cal, TempStr);
        }

        /// <summary>
        /// Reads the display's current values for this point's color and records one step per
        /// channel; each SetLastData call evaluates GetTargetXYZ again, with its side effects.
        /// </summary>
        protected override void DoSetMeasuredState(CalDisplay display)
        {
            double Red;
            double Green;
            double Blue;
            display.GetGamutRGB(this.CommandColor, out Red, out Green, out Blue);

            SetLastData(redControls, Red);
            SetLastData(greenControls, Green);
            SetLastData(blueControls, Blue);
        }

        /// <summary>
        /// Converts the current target and the data point's XnYnZn into linear RGB with the gamut
        /// coordinates, then adds a ScaleStep of display value, measured component and target
        /// component to the control of the matching luminance type. Because the target comes from
        /// GetTargetXYZ, a stuck channel changes the targets used in the other channels' steps.
        /// </summary>
        protected void SetLastData(RGB_ChannelControl currentChannel, double DisplayVal)
        {
            //since we're only utilizing the chomaritcity, fully utilize the white y
            //to make sure that our y value is lower than the white y for this adjustment and not the
            //max found reading
            LinearRGB targetRGB = Formulas.XYZtoRGB_(GetTargetXYZ(), this.Options.GamutCoordinates);
            LinearRGB measurmentRGB = Formulas.XYZtoRGB_(this.DataPoint.XnYnZn, this.Options.GamutCoordinates);

            switch (currentChannel.ChannelLuminanceType)
            {
                case LuminanceTypes.Red:
                    this.redControls.AddStep(new ScaleStep(DisplayVal, measurmentRGB.LinearRed, targetRGB.LinearRed));
                    break;
                case LuminanceTypes.Green:
                    this.greenControls.AddStep(new ScaleStep(DisplayVal, measurmentRGB.LinearGreen, targetRGB.LinearGreen));
                    break;
                case LuminanceTypes.Blue:
                    this.blueControls.AddStep(new ScaleStep(DisplayVal, measurmentRGB.LinearBlue, targetRGB.LinearBlue));
                    break;
            }
        }

        /// <summary>
        /// Evaluates target and measurement once, then handles red, green and blue in turn:
        /// GetBasicChange takes the channel's stimulus percent, target component, measured
        /// component and control, and FindNextValue combines that result with the current value,
        /// which is written back through the ref parameter.
        /// </summary>
        public virtual void GetChange(ref double currentR, ref double currentG, ref double currentB)
        {
            this.firstChange = false;

            LinearRGB maxWeights = Formulas.XYZtoRGB_(GetTargetXYZ(), this.Options.GamutCoordinates);
            LinearRGB measuedRGB = Formulas.XYZtoRGB_(this.DataPoint.XnYnZn, this.Options.GamutCoordinates);

            double newRVal = GetBasicChange(this.DataPoint.Red_StimulusPercent, maxWeights.LinearRed, measuedRGB.LinearRed, this.redControls);
            currentR = this.FindNextValue(newRVal, currentR, this.redControls);

            double newGVal = GetBasicChange(this.DataPoint.Green_StimulusPercent, maxWeights.LinearGreen, measuedRGB.LinearGreen, this.greenControls);
            currentG = this.FindNextValue(newGVal, currentG, this.greenControls);

            double newBVal = GetBasicChange(this.DataPoint.Blue_StimulusPercent, maxWeights.LinearBlue, measuedRGB.LinearBlue, this.blueControls);
            currentB = this.FindNextValue(newBVal, currentB, this.blueControls);
        }

        /// <summary>
        /// Builds the XnYnZn target from the data point's target linear RGB, adjusted for stuck
        /// channels. It also sets modifiedTargets, may mark channels as predicted once, logs
        /// retargeting, and stores the final linear values in lastR, lastG and lastB.
        /// </summary>
        protected override IXnYnZn GetTargetXYZ()
        {
            CalGamut gamut = Options.GamutCoordinates;
            double targetLinearRed = DataPoint.Target_Linear_Red;
            double targetLinearGreen = DataPoint.Target_Linear_Green;
            double targetLinearBlue = DataPoint.Target_Linear_Blue;

            bool redButtomedOut = redControls.CurrentMode == ChannelChangeMethod.BottomedOut;
            bool greenButtomedOut = greenControls.CurrentMode == ChannelChangeMethod.BottomedOut;
            bool blueButtomedOut = blueControls.CurrentMode == ChannelChangeMethod.BottomedOut;

            bool redMaxedOut = redControls.CurrentMode == ChannelChangeMethod.MaxedOut;
            bool greenMaxedOut = greenControls.CurrentMode == ChannelChangeMethod.MaxedOut;
            bool blueMaxedOut = blueControls.CurrentMode == ChannelChangeMethod.MaxedOut;

            // Reset on each call so that it reflects only this evaluation.
            this.modifiedTargets = false;

            // The unmodified target, kept only for the log line.
            XnYnZn current = Formulas.RGBtoXYZ_(new LinearRGB(targetLinearRed, targetLinearGreen, targetLinearBlue), gamut, DataPoint.GetMaxY());

            #region Set Targets for various controls
            // A channel that is maxed out, bottomed out or without hardware cannot reach its own
            // target, so its target becomes the data point's current linear value, accepting the
            // channel where it is.
            if (redMaxedOut || redButtomedOut || this.redControls.CurrentMode == ChannelChangeMethod.NoHardware)
            {
                targetLinearRed = DataPoint.Linear_Red;
                this.modifiedTargets = true;
            }
            if (greenMaxedOut || greenButtomedOut || this.greenControls.CurrentMode == ChannelChangeMethod.NoHardware)
            {
                targetLinearGreen = DataPoint.Linear_Green;
                this.modifiedTargets = true;
            }
            if (blueMaxedOut || blueButtomedOut || this.blueControls.CurrentMode == ChannelChangeMethod.NoHardware)
            {
                targetLinearBlue = DataPoint.Linear_Blue;
                this.modifiedTargets = true;
            }

            //figure out how far off the y we are from the current stimuli
            if (redButtomedOut && greenButtomedOut)
            {
                // With red and green bottomed out, blue's target becomes the Yn still missing from
                // Target_Yn divided by the blue primary's Yn. For example, Target_Yn 0.5, a pinned
                // pair giving 0.4 and a blue primary Yn of 0.1 give (0.5 - 0.4) / 0.1 = 1.0.
                // Because this is the first else-if, it is the branch that runs when all three
                // channels are bottomed out.
                double firstYn = Formulas.RGBtoXYZ_(new LinearRGB(targetLinearRed, targetLinearGreen, 0), gamut, DataPoint.GetMaxY()).Yn;
                targetLinearBlue = (DataPoint.Target_Yn - firstYn) / gamut.Blue.Yn;
                // The freed channel is marked as predicted only on the first retarget of this
                // command.
                if(!this.hasReset)
                {
                    this.blueControls.SetPredicted(true);
                    this.hasReset = true;
                }
            }
            else if (redButtomedOut && blueButtomedOut)
            {
                // Same rebalancing with red and blue pinned: green covers the missing Yn.
                double firstYn = Formulas.RGBtoXYZ_(new LinearRGB(targetLinearRed, 0, targetLinearBlue), gamut, DataPoint.GetMaxY()).Yn;
                targetLinearGreen = (DataPoint.Target_Yn - firstYn) / gamut.Green.Yn;
                if (!this.hasReset)
                {
                    this.greenControls.SetPredicted(true);
                    this.hasReset = true;
                }
            }
            else if (greenButtomedOut && blueButtomedOut)
            {
                // Same rebalancing with green and blue pinned: red covers the missing Yn.
                double firstYn = Formulas.RGBtoXYZ_(new LinearRGB(0, targetLinearGreen, targetLinearBlue), gamut, DataPoint.GetMaxY()).Yn;
                targetLinearRed = (DataPoint.Target_Yn - firstYn) / gamut.Red.Yn;
                if (!this.hasReset)
                {
                    this.redControls.SetPredicted(true);
                    this.hasReset = true;
                }
            }
            else if(redButtomedOut)
            {
                // With only red bottomed out, the Yn left after red's contribution is split
                // between blue and green in the ratio of their original targets, overwriting any
                // pinned value set above. For example, targets of 0.2 for blue and 0.6 for green
                // give ratios 0.25 and 0.75; if the remainder equals 0.25 times the blue Yn plus
                // 0.75 times the green Yn, Weight is 1 and the targets become 0.25 and 0.75.
                double firstYn = Formulas.RGBtoXYZ_(new LinearRGB(targetLinearRed, 0,0), gamut, DataPoint.GetMaxY()).Yn;
                double targetAdjustmentYn = DataPoint.Target_Yn - firstYn;

                double ratioBlue = DataPoint.Target_Linear_Blue / (DataPoint.Target_Linear_Blue + DataPoint.Target_Linear_Green);
                double ratioGreen = DataPoint.Target_Linear_Green / (DataPoint.Target_Linear_Blue + DataPoint.Target_Linear_Green);
                double Weight = (targetAdjustmentYn) / (ratioBlue * gamut.Blue.Yn + ratioGreen * gamut.Green.Yn);
                targetLinearBlue = ratioBlue * Weight;
                targetLinearGreen = ratioGreen * Weight;
                // Both freed channels are marked as predicted, again only once per command.
                if (!this.hasReset)
                {
                    this.greenControls.SetPredicted(true);
                    this.blueControls.SetPredicted(true);
                    this.hasReset = true;
                }
            }
            else if (greenButtomedOut)
            {
                // Same split when only green is bottomed out, shared between red and blue by their
                // original target ratio.
                double firstYn = Formulas.RGBtoXYZ_(new LinearRGB(0, targetLinearGreen, 0), gamut, DataPoint.GetMaxY()).Yn;
                double targetAdjustmentYn = DataPoint.Target_Yn - firstYn;

                double ratioRed = DataPoint.Target_Linear_Red / (DataPoint.Target_Linear_Blue + DataPoint.Target_Linear_Red);
                double RatioBlue = DataPoint.Target_Linear_Blue / (DataPoint.Target_Linear_Blue + DataPoint.Target_Linear_Red);
                double Weight = (targetAdjustmentYn) / (RatioBlue * gamut.Blue.Yn + ratioRed * gamut.Red.Yn);
                targetLinearRed = ratioRed * Weight;
                targetLinearBlue = RatioBlue * Weight;
                if (!this.hasReset)
                {
                    this.redControls.SetPredicted(true);
                    this.blueControls.SetPredicted(true);
                    this.hasReset = true;
                }
            }
            else if (blueButtomedOut)
            {
                // Same split when only blue is bottomed out, shared between red and green by their
                // original target ratio.
                double firstYn = Formulas.RGBtoXYZ_(new LinearRGB(0, 0, targetLinearBlue), gamut, DataPoint.GetMaxY()).Yn;
                double targetAdjustmentYn = DataPoint.Target_Yn - firstYn;

                double ratioRed = DataPoint.Target_Linear_Red / (DataPoint.Target_Linear_Red + DataPoint.Target_Linear_Green);
                double ratioGreen = DataPoint.Target_Linear_Green / (DataPoint.Target_Linear_Red + DataPoint.Target_Linear_Green);
                double Weight = (targetAdjustmentYn) / (ratioRed * gamut.Red.Yn + ratioGreen * gamut.Green.Yn);
                targetLinearRed = ratioRed * Weight;
                targetLinearGreen = ratioGreen * Weight;
                if (!this.hasReset)
                {
                    this.redControls.SetPredicted(true);
                    this.greenControls.SetPredicted(true);
                    this.hasReset = true;
                }
            }
            #endregion

            // Final target built from the possibly rebalanced linear values, scaled with the data
            // point's max Y in the same way as the original target.
            XnYnZn retVal = Formulas.RGBtoXYZ_(new LinearRGB(targetLinearRed, targetLinearGreen, targetLinearBlue), gamut, DataPoint.GetMaxY());
            // Retarget lines are written only when a channel was pinned and a loop log exists;
            // writtenOnLoop is passed to both writes and then set to the current loop count.
            if (this.modifiedTargets && this.PointLog.CurrentLoop != null)
            {
                this.PointLog.CurrentLoop.WriteMessageLineIfNewLoop(String.Format("Original Target XnYnZn {0}, {1}, {2}",
                    current.Xn.ToString("0.#####"),
                    current.Yn.ToString("0.#####"),
                    current.Zn.ToString("0.#####")),
                    this.writtenOnLoop);
                this.PointLog.CurrentLoop.WriteMessageLineIfNewLoop(String.Format("Retargeted for  {0}, {1}, {2}",
                    retVal.Xn.ToString("0.#####"),
                    retVal.Yn.ToString("0.#####"),
                    retVal.Zn.ToString("0.#####")),
                    this.writtenOnLoop);
                this.writtenOnLoop = this.PointLog.CurrentLoop.LoopCount;
            }

            this.lastR = targetLinearRed;
            this.lastG = targetLinearGreen;
            this.lastB = targetLinearBlue;
            return retVal;
        }

        public GamutColor CommandColor
        {
            get
            {
                return this.adjustmentColor;
            }
        }
    }

    /// <summary>
    /// Maps a gamut color to the matching node of a CMS_Controls set; colors outside the six
    /// listed, such as GamutColor.X, give null.
    /// </summary>
    public static class GamutCommandsHelper
    {


        public static CMS_ControlNode GetCurrentNode(CMS_Controls controls, GamutColor adjustmentColor)
        {
            CMS_ControlNode controlNode;
            switch (adjustmentColor)
            {
                case GamutColor.Red:
                    controlNode = controls.RedControl;
                    break;
                case GamutColor.Green:
                    controlNode = controls.GreenControl;
                    break;
                case GamutColor.Blue:
                    controlNode = controls.BlueControl;
                    break;
                case GamutColor.Cyan:
                    controlNode = controls.CyanControl;
                    break;
                case GamutColor.Magenta:
                    controlNode = controls.MagentaControl;
                    break;
                case GamutColor.Yellow:
                    controlNode = controls.YellowControl;
                    break;
                default:
                    controlNode = null;
                    break;
            }
            return controlNode;
        }
    }
}
