/*
 * Adjusts the red, green and blue LUT values at one gray level so that the measured white lands on
 * a scaled target. Each reading is divided by 1.2 times the point's target Y, converted to RGB in
 * the configured gamut, and added to each channel control as a step toward the normalized target
 * 1/1.2. GetChange then asks each channel for its next LUT value. The command finishes once all
 * three controls are inactive, and succeeds only if all three succeeded.
 */
using CalAppPlatform;
using CalBinding;
using CalWinCOM;
using MathNet.Numerics;
using System;

namespace Cal.CalIO
{
    internal class SetTargetedWhite : DisplayStepCommand, IDisplayLevelCommand, IGrayscaleSingleComponent, IComposableCalibrationSingleCommand, IComposableCalibrationCommand, I_RGB_G_Adjust
    {
        protected RGB_ChannelControl redControls = null;
        protected RGB_ChannelControl greenControls = null;
        protected RGB_ChannelControl blueControls = null;

        /// <summary>
        /// Initially the data point's GreenIndex, which is used to name the channel controls. It is
        /// then replaced by levelInfo.Bit, which DoSetMeasuredState uses as the LUT key.
        /// </summary>
        protected readonly UInt16 level;

        /// <summary>
        /// The normalizer is 1.2 times the target Y. For example, a target of 100 gives 120, so a
        /// reading exactly on target becomes 100/120 ≈ 0.833, which equals adjusted_Target_Yn.
        /// </summary>
        protected double originial_Target_Y = 0;
        protected double adjustment_Y_Normalizer = 0;

        protected const double adjustmentPercent = 1.2;
        protected const double adjusted_Target_Yn = 1.0 / 1.2;

        public MeasureDataPoint PreviousDataPoint { get; set; }

        public SetTargetedWhite(MeasureDataPoint dataPoint, ILUT_PointInfo levelInfo, double targetRefY, IOptionsForIO optionInfo, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log) : base(dataPoint, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            // Only gray data points are accepted; any other point throws.
            if (!dataPoint.IsGray)
            {
                throw new ArgumentOutOfRangeException("dataPoint", "dataPoint is not gray, adjusting white requires a gray dataPoint");
            }

            originial_Target_Y = dataPoint.Target_Y;
            adjustment_Y_Normalizer = originial_Target_Y * adjustmentPercent;

            level = dataPoint.GreenIndex;
            double stimulus = dataPoint.StimulusPercent;

            // All three controls are created with GamutColor.Red and no ErrForLargerThanTarget, so
            // their names differ only by luminance type.
            redControls = new RGB_ChannelControl(LuminanceTypes.Red, GamutColor.Red, level, stimulus, levelInfo){ ErrForLargerThanTarget = null } ;
            greenControls = new RGB_ChannelControl(LuminanceTypes.Green, GamutColor.Red, level, stimulus, levelInfo) { ErrForLargerThanTarget = null };
            blueControls = new RGB_ChannelControl(LuminanceTypes.Blue, GamutColor.Red, level, stimulus, levelInfo) { ErrForLargerThanTarget = null };

            PointLog.AddChannel(redControls);
            PointLog.AddChannel(greenControls);
            PointLog.AddChannel(blueControls);

            level = (UInt16)levelInfo.Bit;

            LevelLabel = LuminanceRampCollection.GetDataPointString(level, optionInfo.UI_Options.StimulusUnit, optionInfo.Is8Bit, optionInfo.IsVideoLevels, true);
           double targetLumavalue = targetRefY;
            var unit = Localizer.LOC(optionInfo.UI_Options.LumaUnit.ToString());
            // When LumaUnit is 0, the displayed target is passed through Formulas.ftL; otherwise
            // targetRefY is shown unchanged, formatted to one decimal place.
            if(optionInfo.UI_Options.LumaUnit == 0)
            {
                targetLumavalue = Formulas.ftL(targetRefY); 
            }
            
            StatusMessage = string.Format(Localizer.LOC("AUTOCAL_WHITE_TARGETED"), targetLumavalue.ToString("0.#"), unit);

        }

        /// <summary>
        /// If the data point's target Y has changed since the last reading, the normalizer is
        /// recomputed before the steps are recorded, so new steps are scaled against the new
        /// target.
        /// </summary>
        protected override void DoSetMeasuredState(CalDisplay display)
        {
            GrayscaleLUTPoint lutPoint = display.ActiveGrayscaleLUT.LUT[level];

            if(originial_Target_Y != this.DataPoint.Target_Y)
            {
                originial_Target_Y = this.DataPoint.Target_Y;
                adjustment_Y_Normalizer = this.DataPoint.Target_Y * adjustmentPercent;
            }

            SetLastData(redControls, lutPoint.Red);
            SetLastData(greenControls, lutPoint.Green);
            SetLastData(blueControls, lutPoint.Blue);
        }

        /// <summary>
        /// Records one step per channel that pairs the current LUT value with that channel's
        /// normalized measurement and the fixed normalized target. Adjusted RGB is recomputed on
        /// each call, so a full update converts the same reading three times.
        /// </summary>
        protected virtual void SetLastData(RGB_ChannelControl channel, double displayVal)
        {
            double adjustedRed, adjustedGreen, adjustedBlue;
            this.CalculateAdjustedMeasureValues(this.DataPoint, out adjustedRed, out adjustedGreen, out adjustedBlue);

            switch (channel.ChannelLuminanceType)
            {
                case LuminanceTypes.Red:
                    channel.AddStep(new ScaleStep(displayVal, adjustedRed, adjusted_Target_Yn));
                    break;
                case LuminanceTypes.Green:
                    channel.AddStep(new ScaleStep(displayVal, adjustedGreen, adjusted_Target_Yn));
                    break;
                case LuminanceTypes.Blue:
                    channel.AddStep(new ScaleStep(displayVal, adjustedBlue, adjusted_Target_Yn));
                    break;
            }
        }

        protected void CalculateAdjustedMeasureValues(MeasureDataPoint measurement, out double adjustedRed, out double adjustedGreen, out double adjustedBlue)
        {

            double x = measurement.X / this.adjustment_Y_Normalizer;
            double y = measurement.Y / this.adjustment_Y_Normalizer;
            double z = measurement.Z / this.adjustment_Y_Normalizer;

            // Converts the normalized XYZ to RGB using the gamut coordinates from the options.
            Formulas.XYZtoRGB_(x, y, z, this.Options.GamutCoordinates, out adjustedRed, out adjustedGreen, out adjustedBlue);
        }

        /// <summary>
        /// Only red, green and blue are changed; gammaLutVal is passed through unchanged, yet all
        /// channels are reported for update.
        /// </summary>
        public void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {
            redLutVal = this.GetChannelChange(LuminanceTypes.Red, redLutVal);
            greenLutVal = this.GetChannelChange(LuminanceTypes.Green, greenLutVal);
            blueLutVal = this.GetChannelChange(LuminanceTypes.Blue, blueLutVal);

            channelsToUpdate = LuminanceTypes.All;

        }

        protected double GetChannelChange(LuminanceTypes channelType, double currentLutVal)
        {
            RGB_ChannelControl channelControls = null;
            double value = 0;

            double adjustedRed, adjustedGreen, adjustedBlue;
            this.CalculateAdjustedMeasureValues(this.DataPoint, out adjustedRed, out adjustedGreen, out adjustedBlue);

            switch (channelType)
            {
                case LuminanceTypes.Red:
                    channelControls = this.redControls;
                    value = adjustedRed;
                    break;
                case LuminanceTypes.Green:
                    channelControls = this.greenControls;
                    value = adjustedGreen;
                    break;
                case LuminanceTypes.Blue:
                    channelControls = this.blueControls;
                    value = adjustedBlue;
                    break;
            }

            // The change is computed from a 1.0 reference, the normalized target and the channel's
            // normalized measurement, and is then applied to the current LUT value through the
            // channel's control.
            var change = GetBasicChange(1.0, adjusted_Target_Yn, value, channelControls);
            return FindNextValue(change, currentLutVal, channelControls);
        }

        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            // Completion requires every channel to be inactive, and success requires every channel
            // to be successful.
            var allCompleted = this.redControls.Active == false && this.blueControls.Active == false && this.greenControls.Active == false;
            successfully = this.redControls.Successful && this.greenControls.Successful && this.blueControls.Successful;
            return allCompleted;
        }

        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            // The log line contains the level, the completion reason, the overall success, the
            // loop count, and then each channel's status on its own line.
            string completedMsg = $"\n{this.level} limit white point {completedReason}, Successful: {this.CompletedSuccessfully.ToString()}, Loops: {loopNum}\n" +
                $"{redControls.CurrentStatusMessage()}\n{greenControls.CurrentStatusMessage()}\n{blueControls.CurrentStatusMessage()}\n";
            AppLogger.LogMessage(LoggingCategory.Information, completedMsg);

        }

        public string LevelLabel { get; private set; }
        public int Level => this.level;

        public bool IsAutomated => true;

        /// <summary>
        /// Always null, so a full grayscale run reports no previous LUT point while this command is
        /// current.
        /// </summary>
        public GrayscaleLUTPoint PreviousLUT_Point => null;
    }

}
