/*
 * Adjusts the LUT for one grayscale level until the measured colour meets its targets. Red, green,
 * blue and white (luma) channel controls are built, and only those matching the chosen luminance
 * channel are enabled. Each measurement is fed to the controls through DoSetMeasuredState and
 * SetLastData. GetChange turns their state into new LUT values, limited by the previous level's
 * LUT point on ramp LUTs. DoCheckLocalHitConditions decides when the point is finished, and
 * GetErrorThreshold judges delta E both for this point and against the previous point.
 */
using System;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class SetGrayscalePoint : DisplayStepCommand, IGrayscaleSingleComponent
    {
        protected RGB_ChannelControl redControls;
        protected RGB_ChannelControl greenControls;
        protected RGB_ChannelControl blueControls;
        protected RGB_ChannelControl lumaControls;
        public readonly LuminanceTypes luminanceType;
        /// <summary>
        /// When set, GetChange keeps every channel strictly below the previous point's LUT value.
        /// </summary>
        private readonly bool isRampLUT;


        /// <summary>
        /// The measurement of the neighbouring level adjusted before this one. It is used for the
        /// upper-band delta E check and the ramp limit.
        /// </summary>
        public MeasureDataPoint PreviousDataPoint { get; set; }

        public string LevelLabel { get; private set; }

        public ILUT_PointInfo LutInfo { get; private set; }
       
        public SetGrayscalePoint(MeasureDataPoint dataPoint, LuminanceTypes luminanceChannel, ILUT_PointInfo lutInfo, bool isRampLut,  IOptionsForIO optionData, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log) : 
                base (dataPoint, optionData, deltaE_Threshold, deltaE_Formula, log) 
        {
            LutInfo = lutInfo;
            // All four controls start with hardware support off; the switch below turns on only
            // the channels the luminance type covers.
            redControls = new RGB_ChannelControl(LuminanceTypes.Red, GamutColor.White, LutInfo.Bit, dataPoint.StimulusPercent, lutInfo) { ErrForLargerThanTarget = null };
            greenControls = new RGB_ChannelControl(LuminanceTypes.Green, GamutColor.White, LutInfo.Bit, dataPoint.StimulusPercent, lutInfo) { ErrForLargerThanTarget = null };
            blueControls = new RGB_ChannelControl(LuminanceTypes.Blue, GamutColor.White, LutInfo.Bit, dataPoint.StimulusPercent, lutInfo) { ErrForLargerThanTarget = null };
            lumaControls = new RGB_ChannelControl(LuminanceTypes.White, GamutColor.White, LutInfo.Bit, dataPoint.StimulusPercent, lutInfo) { ErrForLargerThanTarget = null };
            redControls.SetHardwareSupport(false);
            greenControls.SetHardwareSupport(false);
            blueControls.SetHardwareSupport(false);
            lumaControls.SetHardwareSupport(false);

            luminanceType = luminanceChannel;
            switch (luminanceType)
            {
                // White enables only the luma control. All enables red, green and blue but not
                // luma. Any other value leaves every channel disabled.
                case LuminanceTypes.White:
                    lumaControls.SetHardwareSupport(true);
                    break;
                case LuminanceTypes.All:
                    redControls.SetHardwareSupport(true);
                    greenControls.SetHardwareSupport(true);
                    blueControls.SetHardwareSupport(true);
                    break;
                case LuminanceTypes.Red:
                    redControls.SetHardwareSupport(true);
                    break;
                case LuminanceTypes.Green:
                    greenControls.SetHardwareSupport(true);
                    break;
                case LuminanceTypes.Blue:
                    blueControls.SetHardwareSupport(true);
                    break;
            }
            // Only enabled channels are written to the point log.
            if (redControls.IsHardwareSupported)
                PointLog.AddChannel(redControls);
            if (greenControls.IsHardwareSupported)
                PointLog.AddChannel(greenControls);
            if (blueControls.IsHardwareSupported)
                PointLog.AddChannel(blueControls);
            if (lumaControls.IsHardwareSupported)
                PointLog.AddChannel(lumaControls);

            LutInfo = lutInfo;
            isRampLUT = isRampLut;
            // The label is derived from the LUT bit level and the stimulus-unit options, and it
            // also forms the status message.
            LevelLabel = LuminanceRampCollection.GetDataPointString(LutInfo.Bit, optionData.UI_Options.StimulusUnit, optionData.Is8Bit, optionData.IsVideoLevels, true);
            StatusMessage = string.Format(Localizer.LOC("AUTOCAL_GREYSCALE_POINT"), LevelLabel);
        }
       
        /// <summary>
        /// Returns true when the point is finished, and reports through successfully whether all
        /// channels met their conditions.
        /// </summary>
        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            bool allNonActive = !redControls.Active && !blueControls.Active && !greenControls.Active && !lumaControls.Active;

            // Only enabled channels count. If none is enabled, allAtMin stays true.
            bool allAtMin = true;
            if (redControls.IsHardwareSupported)
                allAtMin &= redControls.IsChannelMin;
            if (greenControls.IsHardwareSupported)
                allAtMin &= greenControls.IsChannelMin;
            if (blueControls.IsHardwareSupported)
                allAtMin &= blueControls.IsChannelMin;
            if (lumaControls.IsHardwareSupported)
                allAtMin &= lumaControls.IsChannelMin;

            successfully = redControls.Successful && greenControls.Successful && blueControls.Successful && lumaControls.Successful;
            // At a black level, every enabled channel at its minimum after more than one loop
            // counts as success even if delta E was not reached.
            if (allAtMin && DataPoint.IsBlack && LoopCount > 1)
            {
                //We are at a black point, everything is bottomed out and even if de is not met we are successful here
                DisableInterlocked();
                successfully = true;
                return true;
            }
            // At any other level, a bottomed-out channel ends the point but marks it unsuccessful.
            if (ChannelBottomedOut && !DataPoint.IsBlack)//A channel has bottomed out or set to a steady value to prevent color shifting
            {
                successfully= false;
                return true;  //Point is completed, but did it successfully hit all conditions
            }

            // Otherwise the point is finished only when no channel is still active.
            return allNonActive;
        }
        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            // Placeholder {7} (the completion reason) appears on the first line, ahead of the
            // per-channel status lines {3} to {6}.
            string CompletionLog = string.Format("\n{0} Grayscale point completed {7}, Successful: {1}, Loops: {2}\n{3}\n{4}\n{5}\n{6}\n",
                LutInfo.Bit, CompletedSuccessfully.ToString(),  loopNum,
                redControls.CurrentStatusMessage(), greenControls.CurrentStatusMessage(), blueControls.CurrentStatusMessage(), lumaControls.CurrentStatusMessage(), completedReason);
            AppLogger.LogMessage(LoggingCategory.None, CompletionLog);
        }
        public int Level
        {
            get { return LutInfo.Bit; }
        }

        public GrayscaleLUTPoint PreviousLUT_Point { get; set; }

        /// <summary>
        /// Reads the display's current red, green, blue and gamma values at this level and records
        /// each against its channel's target.
        /// </summary>
        protected override void DoSetMeasuredState(CalDisplay display)
        {
            SetLastData(redControls, display.GetRed(LutInfo.Bit));
            SetLastData(greenControls, display.GetGreen(LutInfo.Bit));
            SetLastData(blueControls, display.GetBlue(LutInfo.Bit));
            SetLastData(lumaControls, display.GetGamma(LutInfo.Bit));            
        }
        protected virtual void SetLastData(RGB_ChannelControl channel, double displayVal)
        {

            // Each channel gets a ScaleStep holding the display value, that channel's own linear
            // target (Yn for white) and the shared local target Yn.
            double YnLocal = GetLocalTargetYn(DataPoint);
            switch (channel.ChannelLuminanceType)
            {
                case LuminanceTypes.Red:
                   channel.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Red, YnLocal));
                    break;
                case LuminanceTypes.Green:
                    channel.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Green, YnLocal));
                    break;
                case LuminanceTypes.Blue:
                    channel.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Blue, YnLocal));
                    break;
                case LuminanceTypes.White:
                    channel.AddStep(new ScaleStep(displayVal, DataPoint.Yn, YnLocal));
                    break;

            }
        }
        protected double GetLocalTargetYn(MeasureDataPoint lastMeasure)
        {
            return lastMeasure.Target_Yn;
        }

        /// <summary>
        /// Updates only the channels that are adjustable, so the caller's values pass through
        /// unchanged for the others. channelsToUpdate is All on every path shown.
        /// </summary>
        public virtual void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {
            channelsToUpdate = LuminanceTypes.All;
            if (redControls.IsAdjustable) 
                redLutVal = GetChannelChange(LuminanceTypes.Red, redLutVal);
            if (greenControls.IsAdjustable)
                greenLutVal = GetChannelChange(LuminanceTypes.Green, greenLutVal);
            if (blueControls.IsAdjustable)
                blueLutVal = GetChannelChange(LuminanceTypes.Blue, blueLutVal);
            // An active luma channel overrides all three colour values with the single gamma value
            // it computes.
            if (lumaControls.Active)
            {
                channelsToUpdate = LuminanceTypes.All;
                //Luma is always updated with all 3 channel.
                gammaLutVal = GetChannelChange(LuminanceTypes.White, greenLutVal);
                redLutVal = gammaLutVal;
                greenLutVal = gammaLutVal;
                blueLutVal = gammaLutVal;
            }
            bool rgbBottomedOut = redControls.CurrentMode == ChannelChangeMethod.BottomedOut 
                          || greenControls.CurrentMode == ChannelChangeMethod.BottomedOut
                          || blueControls.CurrentMode == ChannelChangeMethod.BottomedOut;

            // When a colour channel has bottomed out at a non-black level, the colour values are
            // rebuilt from the previous LUT point, scaled by the ratio of target to previous
            // level. The channels are then frozen so the R:G:B balance stays fixed.
            if (PreviousLUT_Point != null && rgbBottomedOut  && !DataPoint.IsBlack && channelsToUpdate == LuminanceTypes.All)
            {
                //In this case, also de could not be reached, the goal is to keep a constant R:G:B ratio as the brightness drops but de degrades
                //Example: PreviousLUT_Point is 100% but required to hit the 50% point (4700,4800,4850)
                double targetLevelPercent = DataPoint.StimulusPercent;
                double previousLevelPercent = Utility.GetPercentActualFromBit(PreviousLUT_Point.BitLevel, Options.Is8Bit, Options.IsVideoLevels) / 100.0;
                double ratio = targetLevelPercent / previousLevelPercent;
                redLutVal = ratio * PreviousLUT_Point.Red;
                greenLutVal = ratio * PreviousLUT_Point.Green;
                blueLutVal = ratio * PreviousLUT_Point.Blue;
                redControls.SetFrozen();
                greenControls.SetFrozen();
                blueControls.SetFrozen();
                DisableInterlocked();

            }

            //This points LUT must be lower than the previous one.
            if (isRampLUT && PreviousLUT_Point != null && PreviousDataPoint != null && PreviousDataPoint.IsSet && CurrentStage != BalanceStage.ChannelInterlocked)
            {
                // Each channel at or above the previous point is pulled to one step below it. For
                // example, a previous red of 4700, a computed 4750 and a step size of 16 give
                // 4684.
                if (PreviousLUT_Point.Red <= redLutVal)
                {
                    redLutVal = PreviousLUT_Point.Red - LutInfo.StepSize;
                }
                if (PreviousLUT_Point.Green <= greenLutVal)
                {
                    greenLutVal = PreviousLUT_Point.Green - LutInfo.StepSize;
                }
                if (PreviousLUT_Point.Blue <= blueLutVal)
                {
                    blueLutVal = PreviousLUT_Point.Blue - LutInfo.StepSize;
                }
            }
        }
        /// <summary>
        /// Picks the channel control and its linear target, computes the desired intensity from the
        /// stimulus fraction (stimulus percent divided by 100) and the local target Yn, and has the
        /// control turn that into the next LUT value.
        /// </summary>
        protected double GetChannelChange(LuminanceTypes channelType, double currentLutVal)
        {
            RGB_ChannelControl channelCtrl = null;
            double channelLinearTarget = 0.0;
            double targetPercent = DataPoint.StimulusPercent / 100.0;
            double gammaLocalTarget = GetLocalTargetYn(DataPoint);
            switch (channelType)
            {
                case LuminanceTypes.Red:
                    channelCtrl = redControls;
                    channelLinearTarget = DataPoint.Linear_Red;
                    break;
                case LuminanceTypes.Green:
                    channelCtrl = greenControls;
                    channelLinearTarget = DataPoint.Linear_Green;
                    break;
                case LuminanceTypes.Blue:
                    channelCtrl = blueControls;
                    channelLinearTarget = DataPoint.Linear_Blue;
                    break;
                case LuminanceTypes.White:
                    channelCtrl = lumaControls;
                    channelLinearTarget = DataPoint.Yn;
                    break;

            }
            double newIntensity = GetBasicChange(targetPercent, gammaLocalTarget, channelLinearTarget, channelCtrl);
            return FindNextValue(newIntensity, currentLutVal, channelCtrl);
        }


        /// <summary>
        /// Returns true only when this point meets its delta E threshold and also passes the check
        /// against the previous point. The reported adjustment target is the larger of the two
        /// delta E values.
        /// </summary>
        protected override bool GetErrorThreshold(out double adjustmentTargetDe, out double absoluteTargetDe)
        {
            IXnYnZn measXYZ = GetMeasuredXYZ();
            IXnYnZn targetXYZ = GetTargetXYZ();
            double maxY = GetMaxY();
            absoluteTargetDe = DeltaEs.GetDE(DataPoint, DeltaE_Formula);
            bool currentHit = ErrorControl.Evaluate(measXYZ, targetXYZ, Options.GamutCoordinates.White, DeltaE_Threshold, DeltaE_Formula, maxY, out adjustmentTargetDe);

            //Also we must hit the greyscale upper band in HDR mode
            bool greyscaleHit = true;
            double prevDE = 0;
            if (PreviousDataPoint != null && PreviousDataPoint.IsSet)
            {
                // In luminance-priority mode, only the luminance ordering is checked. A previous
                // point dimmer than this one fails the check and raises the adjustment target. For
                // example, an absolute delta E of 2.5 and a threshold of 1.0 give 5.5.
                if (Options.GammaController.IsLuminancePriority)
                {
                    //Just reduce the same luminance
                    if (PreviousDataPoint.Y < DataPoint.Y)
                    {
                        greyscaleHit = false;
                        adjustmentTargetDe = absoluteTargetDe + 3.0 * DeltaE_Threshold;
                    }
                }
                else
                {
                    // Otherwise this point's chromaticity is compared with the previous point's
                    // chromaticity, with both scaled to the previous point's target Yn, so only
                    // colour differs.
                    IXnYnZn upperTaregetXYZ = GetUpperGS_Target(PreviousDataPoint);
                    greyscaleHit = ErrorControl.Evaluate(GetUpperGS_Measure(DataPoint, PreviousDataPoint), upperTaregetXYZ, Options.GamutCoordinates.White, DeltaE_Threshold, DeltaE_Formula, maxY, out prevDE);
                }
            }
            adjustmentTargetDe = Math.Max(adjustmentTargetDe, prevDE);
            return currentHit && greyscaleHit;
        }
        /// <summary>
        /// Builds XYZ from the point's x, y chromaticity and its own target Yn.
        /// </summary>
        private IXnYnZn GetUpperGS_Target(MeasureDataPoint point)
        {
            XYZ XZ = Formulas.XZ(point.x, point.y, point.Target_Yn);
            return new XnYnZn(XZ.X, XZ.Y, XZ.Z);
        }
        /// <summary>
        /// Uses the current measurement's chromaticity with the previous point's target Yn, so it
        /// can be compared with GetUpperGS_Target of that point.
        /// </summary>
        private IXnYnZn GetUpperGS_Measure(MeasureDataPoint currentPoint, MeasureDataPoint previousPoint)
        {
            XYZ XZ = Formulas.XZ(currentPoint.x, currentPoint.y, previousPoint.Target_Yn);
            return new XnYnZn(XZ.X, XZ.Y, XZ.Z);
        }

    }
  


}
