/*
 * Sets up a white-balance adjustment at a reference level and computes each loop's red, green and
 * blue control changes. The constructor picks the target channel from the active control type and
 * marks that same channel as having no hardware support. When all three channels are active, it
 * defers the choice instead. GetChange first lets SetWeakest choose the target when the choice was
 * deferred. It then steps each channel in turn, resetting the target whenever a step reaches zero
 * or the maximum.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class SetReferenceWhiteBalance : BaseWhiteBalance
    {
        bool needsReset = true;




        public SetReferenceWhiteBalance(MeasureDataPoint dataPoint, ILUT_PointInfo lutInfo, Grayscale_ControlType activeControls, IOptionsForIO optionData, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, lutInfo, double.NaN, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            setTargetChannel = false;
            // Each single-control case disables the channel it also names as TargetChannel:
            // Luminance disables red, Blue disables green, Red disables blue.
            switch (activeControls)
            {
                case Grayscale_ControlType.Luminance:
                    redControls.SetHardwareSupport(false);
                    TargetChannel = LuminanceTypes.Red;
                    break;
                case Grayscale_ControlType.Blue:
                    greenControls.SetHardwareSupport(false);
                    TargetChannel = LuminanceTypes.Green;
                    break;
                case Grayscale_ControlType.Red:
                    blueControls.SetHardwareSupport(false);
                    TargetChannel = LuminanceTypes.Blue;
                    break;
                case Grayscale_ControlType.RGB:
                default:
                    setTargetChannel = true;
                    break;
            }

            needsReset = Is100Perc;
            LevelLabel = LuminanceRampCollection.GetDataPointString(level, optionData.UI_Options.StimulusUnit, optionData.Is8Bit, optionData.IsVideoLevels, true);
            StatusMessage = CalAppPlatform.Localizer.LOC("AUTOCAL_GRAYSCALE_BALANCE");

        }

        public override void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {
            channelsToUpdate = LuminanceTypes.All;

            // When SetWeakest reports false, GetChange returns with channelsToUpdate already All
            // and the values as SetWeakest left them. setTargetChannel is read again below, so
            // stepping happens in this same call only if it is false by then.
            if (setTargetChannel )
                if(!SetWeakest(ref redLutVal, ref greenLutVal, ref blueLutVal))
                    return;

            if (!setTargetChannel)
            {
                bool isZero, isMax;
                // Channels are stepped in red, green, blue order. A reset passes all three values
                // by reference before the next channel is stepped, so later channels start from
                // whatever ResetTarget left.
                redLutVal = CalculateNextStep(redControls, redLutVal, out isZero, out isMax);
                if (isZero | isMax)
                    ResetTarget(LuminanceTypes.Red, ref redLutVal, ref greenLutVal, ref blueLutVal);
                greenLutVal = CalculateNextStep(greenControls, greenLutVal, out isZero, out isMax);
                if (isZero | isMax)
                ResetTarget(LuminanceTypes.Green, ref redLutVal, ref greenLutVal, ref blueLutVal);
                blueLutVal = CalculateNextStep(blueControls, blueLutVal, out isZero, out isMax);
                if (isZero | isMax)
                    ResetTarget(LuminanceTypes.Blue, ref redLutVal, ref greenLutVal, ref blueLutVal);
            }
        }

    }
}
