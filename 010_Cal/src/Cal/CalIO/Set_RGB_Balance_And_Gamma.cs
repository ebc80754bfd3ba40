/*
 * Balances one grayscale point's red, green and blue LUT values and also steps a fourth, luminance
 * control toward a gamma target. Measured display values enter through DoSetMeasuredState, which
 * passes each channel to SetLastData. Red, green and blue go to the base class, while the white
 * reading becomes a step on the luminance control, scored against a reference Y. GetChange either
 * lets SetWeakest pick a target or steps each RGB channel, and below 100 percent it also moves the
 * gamma LUT value through GetLummaChange. The point is done once all four controls are inactive.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Set_RGB_Balance_And_Gamma : BaseWhiteBalance
    {
        private RGB_ChannelControl lumaControls;
        private IGammaFormula gammaFormula;
        protected ILUT_PointInfo LumaInfo;
        public override GrayscaleLUTPoint PreviousLUT_Point { get; set; }

        public readonly LuminanceTypes luminanceType = LuminanceTypes.RGB_G;

        public Set_RGB_Balance_And_Gamma(
          MeasureDataPoint dataPoint,
          ILUT_PointInfo rgbInfo,
          ILUT_PointInfo lumaInfo,
          double target_PointGamma,
          Grayscale_ControlType activeControls,
          IOptionsForIO optionData,
          double deltaE_Threshold,
          DeltaEFormulas deltaE_Formula,
          AutoCalLog log)
          : base(dataPoint, rgbInfo, target_PointGamma, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            LumaInfo = lumaInfo;
            // The luminance control runs on the White channel with the RGB info's bit depth and
            // this point's stimulus, and it is added to PointLog alongside the colour channels.
            lumaControls = new RGB_ChannelControl(LuminanceTypes.White, GamutColor.Black, rgbInfo.Bit, dataPoint.StimulusPercent, LumaInfo);
            PointLog.AddChannel(lumaControls);
            gammaFormula = optionData.GammaController;
            StatusMessage = string.Format(Localizer.LOC(@"AUTOCAL_GREYSCALE_POINT"), LevelLabel);
        }

        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            // Returns true only when all four controls are inactive; successfully is true only if
            // all four also succeeded.
            bool allInactive = !redControls.Active && blueControls.Active == false && greenControls.Active == false && lumaControls.Active == false;
            successfully = redControls.Successful && greenControls.Successful && blueControls.Successful && lumaControls.Successful;
            return allInactive;
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            // The display's red, green and blue values and its gamma value at this level all pass
            // through SetLastData. The gamma value is passed as White, which routes it to the
            // luminance control.
            SetLastData(LuminanceTypes.Red, display.GetRed(level));
            SetLastData(LuminanceTypes.Green, display.GetGreen(level));
            SetLastData(LuminanceTypes.Blue, display.GetBlue(level));
            this.SetLastData(LuminanceTypes.White, display.GetGamma(this.level));
        }

        /// <summary>
        /// Only White reaches the branch below, where it steps the luminance control; every other
        /// channel is handled by the base class.
        /// </summary>
        protected override void SetLastData(LuminanceTypes channel, double displayVal)
        {
            if (channel != LuminanceTypes.White)
            {
                base.SetLastData(channel, displayVal);
            }
            else
            {
                // With no point gamma (NaN), the reference Y is the point's own Target_Yn.
                // Otherwise the gamma formula computes it from the stimulus, the point gamma and
                // the point's minimum and maximum Y, and the White step pairs the display value
                // with the measured Yn and that reference.
                double targetRatio = GetTargetRatio(DataPoint);
                double x = DataPoint.StimulusPercent;
                double referenceY;
                if (double.IsNaN(target_PointGamma))
                    referenceY = DataPoint.Target_Yn;
                else
                    referenceY = gammaFormula.LinearizePointGamma(x, target_PointGamma, DataPoint.GetMinY(), DataPoint.GetMaxY());
                switch (channel)
                {
                    case LuminanceTypes.Red:
                        redControls.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Red * targetRatio, referenceY));
                        break;
                    case LuminanceTypes.Green:
                        greenControls.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Green * targetRatio, referenceY));
                        break;
                    case LuminanceTypes.Blue:
                        blueControls.AddStep(new ScaleStep(displayVal, DataPoint.Linear_Blue * targetRatio, referenceY));
                        break;
                    case LuminanceTypes.White:
                        lumaControls.AddStep(new ScaleStep(displayVal, DataPoint.Yn, referenceY));
                        break;
                }
            }
        }

        private double GetPercentFromWekestChannel(MeasureDataPoint lastMeasure)
        {
            double percentFromWekestChannel = 100.0;
            switch (TargetChannel)
            {
                case LuminanceTypes.Red:
                    percentFromWekestChannel = lastMeasure.Percent_Red;
                    break;
                case LuminanceTypes.Green:
                    percentFromWekestChannel = lastMeasure.Percent_Green;
                    break;
                case LuminanceTypes.Blue:
                    percentFromWekestChannel = lastMeasure.Percent_Blue;
                    break;
            }
            return percentFromWekestChannel;
        }

        public override void GetChange(
          ref double redLutVal,
          ref double greenLutVal,
          ref double blueLutVal,
          ref double gammaLutVal,
          out LuminanceTypes channelsToUpdate)
        {
            // channelsToUpdate is RGB_G on every call, even when the call only picks the target or
            // skips the gamma step.
            channelsToUpdate = LuminanceTypes.RGB_G;
            // While the target is unset, SetWeakest runs and the method returns regardless of its
            // result.
            if (setTargetChannel && !SetWeakest(ref redLutVal, ref greenLutVal, ref blueLutVal) || setTargetChannel)
                return;
            bool ignoreAddToResponse;
            bool inputChangeTooSmall;
            redLutVal = CalculateNextStep(redControls, redLutVal, out ignoreAddToResponse, out inputChangeTooSmall);
            // A channel whose step reports ignoreAddToResponse triggers ResetTarget, which may
            // rewrite all three ref values before the next channel steps.
            if (ignoreAddToResponse)
                ResetTarget(LuminanceTypes.Red, ref redLutVal, ref greenLutVal, ref blueLutVal);
            greenLutVal = CalculateNextStep(greenControls, greenLutVal, out ignoreAddToResponse, out inputChangeTooSmall);
            if (ignoreAddToResponse)
                ResetTarget(LuminanceTypes.Green, ref redLutVal, ref greenLutVal, ref blueLutVal);
            blueLutVal = CalculateNextStep(blueControls, blueLutVal, out ignoreAddToResponse, out inputChangeTooSmall);
            if (ignoreAddToResponse)
                ResetTarget(LuminanceTypes.Blue, ref redLutVal, ref greenLutVal, ref blueLutVal);
            // At the 100 percent point gammaLutVal is left as passed in; only lower points adjust
            // it.
            if (Is100Perc)
                return;
            gammaLutVal = GetLummaChange(gammaLutVal);
        }

        protected double GetLummaChange(double currentLutVal)
        {
            // StimulusPercent is already the 0..1 fraction LinearizePointGamma takes.
            double x = DataPoint.StimulusPercent;
            double referenceY;
            // This is the same reference as in SetLastData, except that a missing gamma controller
            // also falls back to Target_Yn.
            if (double.IsNaN(target_PointGamma) || gammaFormula == null)
                referenceY = DataPoint.Target_Yn;
            else
                referenceY = gammaFormula.LinearizePointGamma(x, target_PointGamma, DataPoint.GetMinY(), DataPoint.GetMaxY());
            RGB_ChannelControl lumaControl = lumaControls;
            double measuredY = DataPoint.Yn;
            // GetBasicChange works from the stimulus, the reference Y, the measured Y and the luma
            // control. FindNextValue then turns that result into the next LUT value, starting from
            // currentLutVal.
            double basicChange = GetBasicChange(x, referenceY, measuredY, lumaControls);
            return FindNextValue(basicChange, currentLutVal, lumaControl);
        }

        protected override void ClearCompletedState() => base.ClearCompletedState();
    }
}
