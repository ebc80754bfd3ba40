/*
 * A white-balance step that adjusts the red, green and blue LUT values of one grayscale point,
 * using the shared BaseWhiteBalance machinery. The constructor either fixes the target channel
 * from a manual control type or leaves it to be chosen later. GetChange then either calls
 * SetStrongest to choose the target, or advances each channel one step and calls ResetTarget for
 * any channel whose input change came out too small.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class SetMinimumWhiteBalance : BaseWhiteBalance
    {
        public SetMinimumWhiteBalance(
          MeasureDataPoint dataPoint,
          ILUT_PointInfo lutInfo,
          double gamma,
          bool doRead,
          Grayscale_ControlType activeControls,
          bool isAutomated,
          IOptionsForIO optionData,
          double deltaE_Threshold,
          DeltaEFormulas deltaE_Formula,
          AutoCalLog log)
          : base(dataPoint, lutInfo, gamma, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            this.setTargetChannel = false;
            // For each of the three manual control types, the channel whose hardware support is
            // switched off also becomes the target channel, and setTargetChannel stays false. Any
            // other type leaves the target to be picked in GetChange.
            switch (activeControls)
            {
                case Grayscale_ControlType.Manual_Blue:
                    this.redControls.SetHardwareSupport(false);
                    this.TargetChannel = LuminanceTypes.Red;
                    break;
                case Grayscale_ControlType.Manual_Green:
                    this.greenControls.SetHardwareSupport(false);
                    this.TargetChannel = LuminanceTypes.Green;
                    break;
                case Grayscale_ControlType.Manual_Red:
                    this.blueControls.SetHardwareSupport(false);
                    this.TargetChannel = LuminanceTypes.Blue;
                    break;
                default:
                    this.setTargetChannel = true;
                    break;
            }
            StatusMessage = Localizer.LOC(@"AUTO_CAL_BALANCE_MINIMUM");
        }

        public override void GetChange(
          ref double redLutVal,
          ref double greenLutVal,
          ref double blueLutVal,
          ref double gammaLutVal,
          out LuminanceTypes channelsToUpdate)
        {
            channelsToUpdate = LuminanceTypes.All;
            // While the target is still unset, SetStrongest runs and the method returns regardless
            // of its result, so no channel is stepped on that call.
            if (this.setTargetChannel && !this.SetStrongest(ref redLutVal, ref greenLutVal, ref blueLutVal) || this.setTargetChannel)
                return;
            bool ignoreAddToResponse;
            bool inputChangeTooSmall;
            // Channels step in red, green, blue order. ResetTarget may rewrite all three ref
            // values, so later channels step from whatever values it leaves.
            redLutVal = this.CalculateNextStep(this.redControls, redLutVal, out ignoreAddToResponse, out inputChangeTooSmall);
            if (inputChangeTooSmall)
                this.ResetTarget(LuminanceTypes.Red, ref redLutVal, ref greenLutVal, ref blueLutVal);
            greenLutVal = this.CalculateNextStep(this.greenControls, greenLutVal, out ignoreAddToResponse, out inputChangeTooSmall);
            if (inputChangeTooSmall)
                this.ResetTarget(LuminanceTypes.Green, ref redLutVal, ref greenLutVal, ref blueLutVal);
            blueLutVal = this.CalculateNextStep(this.blueControls, blueLutVal, out ignoreAddToResponse, out inputChangeTooSmall);
            if (!inputChangeTooSmall)
                return;
            this.ResetTarget(LuminanceTypes.Blue, ref redLutVal, ref greenLutVal, ref blueLutVal);
        }
    }
}
