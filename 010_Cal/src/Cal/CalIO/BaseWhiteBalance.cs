/*
 * Balances red, green and blue at one grayscale level so the display's white or gray at that level
 * matches its target. One RGB_ChannelControl is built per channel. SetStrongest or SetWeakest
 * chooses one of them as the target channel and freezes it, and the other two are then driven
 * toward it. Each measurement is turned into a ScaleStep per channel, normalised to the target
 * channel's linear value. CalculateNextStep turns that normalised measurement into the next LUT
 * value through GetChannelChange and FindNextValue. Subclasses supply GetChange and decide when to
 * call SetStrongest, SetWeakest or ResetTarget.
 */
using System;
using CalAppPlatform;
using MathNet.Numerics;
using Newtonsoft.Json;


namespace Cal.CalIO
{
    /// <summary>
    /// Apply a white balance command for a single measurement.
    /// </summary>
    public abstract class BaseWhiteBalance : DisplayStepCommand, IGrayscaleSingleComponent, I_RGB_G_Adjust, IDisplayLevelCommand
    {

        /// <summary>
        /// Taken from the data point's IsWhite flag.
        /// </summary>
        public readonly bool Is100Perc;
        public readonly double target_PointGamma;
        /// <summary>
        /// LUT position of this point, taken from lutInfo.Bit. It is the index used to read the
        /// display's per-channel values and to build LevelLabel.
        /// </summary>
        protected readonly int level;
        public string LevelLabel { get;  protected set; }

        /// <summary>
        /// True until SetStrongest or SetWeakest chooses and freezes a target channel; both clear
        /// it when they return true.
        /// </summary>
        protected bool setTargetChannel = true;
        public readonly bool doRead;
        /// <summary>
        /// The channel the other two are balanced against. When it holds none of Red, Green or
        /// Blue, GetTargetRatio and GetTargetPadding fall back to the minimum of the three linear
        /// values.
        /// </summary>
        protected LuminanceTypes TargetChannel;
        protected readonly RGB_ChannelControl redControls;
        protected readonly RGB_ChannelControl greenControls;
        protected readonly RGB_ChannelControl blueControls;

        protected ILUT_PointInfo LutInfo;
        /// <summary>
        /// Set by the first SetWeakest call that resets the LUTs instead of choosing a target, so
        /// the next call chooses one without resetting again.
        /// </summary>
        private bool alreadyReset;
        /// <summary>
        /// Create a white balance command.
        /// </summary>
        /// <param name="dataPoint">A measured data point.</param>
        /// <param name="lutInfo">Luminance Data information that belongs to the given Luminance Level.</param>
        /// <param name="optionData">The Calibration options.</param>
        public BaseWhiteBalance(MeasureDataPoint dataPoint, ILUT_PointInfo lutInfo, double targetGamma, IOptionsForIO optionData, double deltaE_Threshold,
            DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            LutInfo = lutInfo;
            Is100Perc = dataPoint.IsWhite;
            target_PointGamma = targetGamma;
            this.level = lutInfo.Bit;
            // Each channel control starts with ErrForLargerThanTarget cleared. All three are
            // registered with PointLog below so their steps appear in this point's log.
            this.redControls = new RGB_ChannelControl(LuminanceTypes.Red, GamutColor.OtherColor, this.level, dataPoint.StimulusPercent, LutInfo, 0.005) { ErrForLargerThanTarget = null };
            this.greenControls = new RGB_ChannelControl(LuminanceTypes.Green, GamutColor.OtherColor, this.level, dataPoint.StimulusPercent, LutInfo, 0.005) { ErrForLargerThanTarget = null };
            this.blueControls = new RGB_ChannelControl(LuminanceTypes.Blue, GamutColor.OtherColor, this.level, dataPoint.StimulusPercent, LutInfo, 0.005) { ErrForLargerThanTarget = null };
            PointLog.AddChannel(redControls);
            PointLog.AddChannel(greenControls);
            PointLog.AddChannel(blueControls);
            // Human-readable name of this level, formatted from the stimulus unit, bit depth and
            // video-level options.
            LevelLabel = LuminanceRampCollection.GetDataPointString(this.level, optionData.UI_Options.StimulusUnit, optionData.Is8Bit, 
                optionData.IsVideoLevels, true);
        }

        /// <summary>
        /// To sort this by level if needed, which it is.
        /// </summary>
        public int Level { get { return this.level; } }

        #region abstract members

        /// <summary>
        /// Get the updated RGB_Delta and Gamma_Delta values that we'll apply to the display.
        /// </summary>
        /// <param name="redLutVal">The current red color lut value.</param>
        /// <param name="greenLutVal">The current green color lut value.</param>
        /// <param name="blueLutVal">The current blue color lut value.</param>
        /// <param name="gammaLutVal">The current Gamma lut value (max = 1023).</param>
        /// <param name="channelsToUpdate">Which channels did we change.  This is needed so we don't mess with a QC that's been set by the QC refinement.</param>
        public abstract void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, 
            ref double gammaLutVal, out LuminanceTypes channelsToUpdate);

        #endregion

        #region protected methods

        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            // Hit and success are judged separately: all three channels can be inactive while one
            // has not succeeded, which ends the point as unsuccessful.
            bool hit = !this.redControls.Active&& !this.blueControls.Active && !this.greenControls.Active;
            successfully = this.redControls.Successful  && this.greenControls.Successful&&this.blueControls.Successful;
            return hit;
        }

        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            string commandLog = string.Format("\n{0} RGB Balance completed - {6}, Successful: {1}, Loops: {2}\n{3}\n{4}\n{5}\n",
                this.level.ToString(), 
                this.CompletedSuccessfully.ToString(),
                loopNum, 
                this.redControls.CurrentStatusMessage(),
                this.greenControls.CurrentStatusMessage(),
                this.blueControls.CurrentStatusMessage(),
                completedReason);
            AppLogger.LogMessage(LoggingCategory.Error, commandLog);
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            // Reads the display's current red, green and blue values at this level and records
            // each against the latest measurement, giving every channel control one new step per
            // measurement.
            this.SetLastData(LuminanceTypes.Red, display.GetRed(this.level));
            this.SetLastData(LuminanceTypes.Green, display.GetGreen(this.level));
            this.SetLastData(LuminanceTypes.Blue, display.GetBlue(this.level));
        }

        /// <summary>
        /// Call SetLastData for the given channel based on if we're doing a color temp, or a white point.
        /// </summary>
        protected virtual void SetLastData(LuminanceTypes channel, double displayVal)
        {
            // Measurements are normalised to the target channel, so the step target is 1. Example:
            // linear R 0.8, G 1.0, B 0.9 with Red as target gives a scale of 1.25, so red records
            // 1.0, green 1.25 and blue 1.125.
            double scaleMatrix = GetTargetRatio(DataPoint);

            switch (channel)
            {
                case LuminanceTypes.Red:
                    this.redControls.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Red * scaleMatrix, 1));
                    break;
                case LuminanceTypes.Green:
                    this.greenControls.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Green * scaleMatrix, 1));
                    break;
                case LuminanceTypes.Blue:
                    this.blueControls.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Blue * scaleMatrix, 1));
                    break;
                default: break;
            }
        }

        //What percentage of new range should we pad for the target channel.
        protected double GetTargetPadding(MeasureDataPoint currentMeasure)
        {
            // Returns how far the target channel's linear value sits below 1. Example: target Blue
            // with Linear_Blue 0.9 gives 0.1; a value above 1 gives a negative padding.
            double frozenRatio = currentMeasure.Target_Linear_Green;
            switch (TargetChannel)
            {
                case LuminanceTypes.Red: frozenRatio = currentMeasure.Linear_Red; break;
                case LuminanceTypes.Green: frozenRatio = currentMeasure.Linear_Green; break;
                case LuminanceTypes.Blue: frozenRatio = currentMeasure.Linear_Blue; break;
                default: frozenRatio = Math.Min(currentMeasure.Linear_Red, Math.Min(currentMeasure.Linear_Green, currentMeasure.Linear_Blue));
                    break;
            }
            return 1 - frozenRatio;
        }

        protected double GetTargetRatio(MeasureDataPoint currentMeasure)
        {
            double frozenRatio = currentMeasure.Target_Linear_Green;
            switch (TargetChannel)
            {
                case LuminanceTypes.Red: frozenRatio = currentMeasure.Linear_Red; break;
                case LuminanceTypes.Green: frozenRatio = currentMeasure.Linear_Green; break;
                case LuminanceTypes.Blue: frozenRatio = currentMeasure.Linear_Blue; break;
                default: frozenRatio = Math.Min(currentMeasure.Linear_Red, Math.Min(currentMeasure.Linear_Green, currentMeasure.Linear_Blue)); break;
            }
            // A zero or negative target value would divide by zero or flip the sign, so the ratio
            // falls back to 1 and the measurements are used unscaled.
            if (frozenRatio > 0) return 1.0d / frozenRatio;
            return 1.0d;
        }

        /// <summary>
        /// Reset the target channel if, for instance, the target color can still get dimmer with a stronger setting.
        /// </summary>
        protected void ResetTarget(LuminanceTypes newChannel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal)
        {
            // The previous target is captured before TargetChannel changes, because it is the
            // channel that gets thawed and, on a switch to Green or Blue, stepped again.
            LuminanceTypes currentTarget = TargetChannel;
            bool Maxed;
            bool Bottomed;
            // A switch to Red only thaws the old target. A switch to Green also steps red if red
            // was the old target. A switch to Blue steps red if red was the old target and
            // otherwise steps green. The step comes from CalculateNextStep, which by then
            // normalises to the new target.
            if (newChannel == LuminanceTypes.Red)
            {
                TargetChannel = LuminanceTypes.Red;
                // If newChannel equals the current target, that same channel is thawed and its
                // steps are cleared.
                Reactivate(currentTarget);
            }
            if (newChannel == LuminanceTypes.Green)
            {
                TargetChannel = LuminanceTypes.Green;
                Reactivate(currentTarget);
                if (currentTarget == LuminanceTypes.Red)
                {
                    redLutVal = CalculateNextStep(this.redControls, redLutVal, out Maxed, out Bottomed);
                }
            }
            if (newChannel == LuminanceTypes.Blue)
            {
                TargetChannel = LuminanceTypes.Blue;
                Reactivate(currentTarget);
                if (currentTarget == LuminanceTypes.Red)
                {
                    redLutVal = CalculateNextStep(this.redControls, redLutVal, out Maxed, out Bottomed);
                }
                else
                {
                    greenLutVal = CalculateNextStep(this.greenControls, greenLutVal, out Maxed, out Bottomed);
                }
            }
        }

        private void Reactivate(LuminanceTypes channelToSwitchOn)
        {
            // Clearing the steps drops the history recorded while the channel was frozen, so its
            // next estimate starts only from new measurements.
            PointLog.WriteMessageLine("Thawing channel " + channelToSwitchOn.ToString());
            switch (channelToSwitchOn)
            {
                case LuminanceTypes.Red:
                    this.redControls.ClearAllSteps();
                    this.redControls.SetThawed();
                    break;
                case LuminanceTypes.Green:
                    this.greenControls.ClearAllSteps();
                    this.greenControls.SetThawed();
                    break;
                case LuminanceTypes.Blue:
                    this.blueControls.ClearAllSteps();
                    this.blueControls.SetThawed();
                    break;
                default: break;
            }

        }

        /// <summary>
        /// Get the value for the next step in the loop for the given channel.
        /// </summary>
        /// <param name="currentChannel">The channel we're of whose next value we're capturing.</param>
        /// <param name="currentLutValue">The LUT value currently.</param>
        /// <param name="ChannelMaxedOut">Was this channel maxed out this round.</param>
        /// <param name="ChannelBottomedOut">Was this channel bottomed out this round.</param>
        /// <returns>The lut value for the next loop.</returns>
        protected double CalculateNextStep(RGB_ChannelControl currentChannel, double currentLutValue, out bool ChannelMaxedOut, out bool ChannelBottomedOut)
        {
            ChannelBottomedOut = false;
            ChannelMaxedOut = false;

            const double gammaVal = 1;
            // Recomputed from the shared DataPoint on each call, so the result follows whatever
            // TargetChannel holds at that moment.
            double target_PointRatio = GetTargetRatio(DataPoint);

            double rgbMeasure = 0;

            // A channel control of any other type leaves the measure at 0.
            switch (currentChannel.ChannelLuminanceType)
            {
                case LuminanceTypes.Red: rgbMeasure = DataPoint.Linear_Red; break;
                case LuminanceTypes.Green: rgbMeasure = DataPoint.Linear_Green; break;
                case LuminanceTypes.Blue: rgbMeasure = DataPoint.Linear_Blue; break;
            }


            // After scaling, the target channel's own measure equals 1 when its value is positive.
            // This is why the target passed on is the constant 1 above.
            rgbMeasure *= target_PointRatio;

            currentLutValue = GetChannelChange(currentChannel, 
                rgbMeasure, 
                gammaVal, 
                currentLutValue);

            // The mode is read after GetChannelChange, so a limit reached while finding the next
            // value is reported through the out flags.
            if (currentChannel.CurrentMode == ChannelChangeMethod.MaxedOut)
            {
                ChannelMaxedOut = true;
            }

            if (currentChannel.CurrentMode == ChannelChangeMethod.BottomedOut)
            {
                ChannelBottomedOut = true;
            }
            
            return currentLutValue;
        }

        protected double GetChannelChange(RGB_ChannelControl currentChannel, double linearVal, double linearTarget, double currentLutVal)
        {
            // Both measure and target go through CalcStep with DefaultGammaForAdjCalc. Their
            // difference is multiplied by 100 and by the LUT's LinearScalar before FindNextValue
            // turns it into the next LUT value. Example: CalcStep results of 0.95 for the measure
            // and 1.0 for the target pass on 5 times LinearScalar.
            double linear_delta = CalcStep(linearVal, DefaultGammaForAdjCalc);
            double linear_diff = (CalcStep(linearTarget, DefaultGammaForAdjCalc) - linear_delta) * 100;
            linear_diff *= this.LutInfo.LinearScalar;
            return FindNextValue(linear_diff, currentLutVal, currentChannel);
        }

        protected bool SetStrongest(ref double redLutVal, ref double greenLutVal, ref double blueLutVal)
        {
            //Have to do this because R, B and G can change the others if they're the closest match, so we don't bother doing the check if the values are already different.
            if (!(redLutVal == this.redControls.Min && greenLutVal == this.greenControls.Min && blueLutVal == this.blueControls.Min)
                && DataPoint.IsBlack) //We can set them all to zero if one of them is too high.
            { 
                // For a black point whose LUTs are not all at their minimum, all three go to 0 and
                // false is returned with no target chosen; setTargetChannel stays true.
                redLutVal = 0;
                greenLutVal = 0;
                blueLutVal = 0;
                return false;
            }
            // The highest linear value wins. On a tie the earlier channel in red, green, blue
            // order is kept, because only a strictly greater value replaces it. Example: R 0.9, G
            // 1.0, B 1.0 picks Green.
            double tempVal = DataPoint.Linear_Red;
            TargetChannel = LuminanceTypes.Red;
            if (DataPoint.Linear_Green > tempVal)
            {
                TargetChannel = LuminanceTypes.Green;
                tempVal = DataPoint.Linear_Green;
            }
            if (DataPoint.Linear_Blue > tempVal)
            {
                TargetChannel = LuminanceTypes.Blue;
            }

            // Only the chosen target is frozen; the other two stay active and are driven toward
            // it.
            switch (TargetChannel)
            {
                case LuminanceTypes.Red:
                    this.redControls.SetFrozen();
                    break;
                case LuminanceTypes.Green:
                    this.greenControls.SetFrozen();
                    break;
                case LuminanceTypes.Blue:
                    this.blueControls.SetFrozen();
                    break;
                default:
                    break;
            }
            this.setTargetChannel = false;
            return true;
        }

        protected bool SetWeakest(ref double redLutVal, ref double greenLutVal, ref double blueLutVal)
        {
            double defaultValue;
            // A NaN default in the LUT info makes the maximum serve as the reset value.
            if (double.IsNaN(LutInfo.Default)) defaultValue = LutInfo.Max;
            else defaultValue = LutInfo.Default;

            // The LUTs count as at default only when each of the three is within 0.01 of it.
            bool lutsAreDefault = redLutVal.AlmostEqual(defaultValue, 0.01) && greenLutVal.AlmostEqual(defaultValue, 0.01) && blueLutVal.AlmostEqual(defaultValue, 0.01);
            bool nonZeroTarget = DataPoint.StimulusPercent >= 1;
            // A target is chosen at once when the LUTs are already at default, when the stimulus
            // is below 1 percent, or after one reset has already been done.
            if (lutsAreDefault || !nonZeroTarget || this.alreadyReset)
            {
                // The mirror of SetStrongest: the lowest linear value wins, and ties keep the
                // earlier channel in red, green, blue order. Example: R 0.7, G 0.7, B 0.8 picks
                // Red.
                double tempVal = DataPoint.Linear_Red;
                TargetChannel = LuminanceTypes.Red;
                if (DataPoint.Linear_Green < tempVal)
                {
                    TargetChannel = LuminanceTypes.Green;
                    tempVal = DataPoint.Linear_Green;
                }
                if (DataPoint.Linear_Blue < tempVal)
                {
                    TargetChannel = LuminanceTypes.Blue;
                }

                switch (TargetChannel)
                {
                    case LuminanceTypes.Red:
                        this.redControls.SetFrozen();
                        break;
                    case LuminanceTypes.Green:
                        this.greenControls.SetFrozen();
                        break;
                    case LuminanceTypes.Blue:
                        this.blueControls.SetFrozen();
                        break;
                    default:
                        break;
                }
                this.setTargetChannel = false;
                return true;
            }
            // Only LUTs that are all equal are moved to the default; unequal values are left as
            // they are. Either way alreadyReset makes the next call choose a target.
            if (redLutVal == greenLutVal && greenLutVal == blueLutVal)
            {
                redLutVal = defaultValue;
                greenLutVal = defaultValue;
                blueLutVal = defaultValue;
            }
            this.alreadyReset = true;
            return false;
        }
        #endregion

        #region IGrayscaleSingleComponent implementation
        /// <summary>
        /// Both members return null and discard any value assigned to them.
        /// </summary>
        public virtual GrayscaleLUTPoint PreviousLUT_Point { get { return null; } set { } }
        public MeasureDataPoint PreviousDataPoint { get { return null; } set { } }

        #endregion
    }
}
