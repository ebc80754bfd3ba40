/*
 * Steers a display's red, green and blue controls toward a reference white, with an abstract class
 * holding the three control keys and two subclasses binding them to the display's gain keys or its
 * cut keys. Measured and target colours are both rebuilt from chromaticity x,y at the data point's
 * target luminance. After each reading, the current value of every hardware-supported channel is
 * read back from the display and stored through SetLastData.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public abstract class SetRGB : SetReferenceWhiteBalance
    {
        protected readonly string RedKey;

        protected readonly string GreenKey;

        protected readonly string BlueKey;

        protected bool AssertIsCompleted;

        public SetRGB(MeasureDataPoint dataPoint, ILUT_PointInfo lutInfo, Grayscale_ControlType activeControls, 
            IOptionsForIO optionData, double deltaE_Threshold, DeltaEFormulas deltaE_Formula,
            string redKey, string greenKey, string blueKey, AutoCalLog log) 
            : base(dataPoint, lutInfo, activeControls, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            AssertIsCompleted = false;
            RedKey = redKey;
            GreenKey = greenKey;
            BlueKey = blueKey;
        }

        /// <summary>
        /// True when at least one of the three channels has hardware support; when false,
        /// DoSetMeasuredState records nothing.
        /// </summary>
        public bool HasSupportedHardware
        {
            get
            {
                return redControls.IsHardwareSupported || greenControls.IsHardwareSupported ||
                    blueControls.IsHardwareSupported;
            }
        }

        protected override IXnYnZn GetMeasuredXYZ()
        {
            return GetFrom_xy(DataPoint.x, DataPoint.y);
        }

        protected override IXnYnZn GetTargetXYZ()
        {
            return GetFrom_xy(DataPoint.Target_x, DataPoint.Target_y);
        }

        /// <summary>
        /// Y is fixed to Target_Yn for both measured and target points, so the two colours differ
        /// only in X and Z derived from x,y.
        /// </summary>
        private XnYnZn GetFrom_xy(double x, double y)
        {
            double Xn, Zn;
            Formulas.XZ(x, y, DataPoint.Target_Yn, out Xn, out Zn);
            return new XnYnZn(Xn, DataPoint.Target_Yn, Zn);
        }

        /// <summary>
        /// Each channel is checked on its own: an unsupported channel is skipped, so its last data
        /// is left unchanged while the others are updated.
        /// </summary>
        protected override void DoSetMeasuredState(CalDisplay display)
        {
            if (redControls.IsHardwareSupported)
            {
                double redValue = display.GetControlValue(RedKey);
                SetLastData(LuminanceTypes.Red, redValue); 
            }

            if (greenControls.IsHardwareSupported)
            {
                double greenValue = display.GetControlValue(GreenKey);
                SetLastData(LuminanceTypes.Green, greenValue);
            }

            if (blueControls.IsHardwareSupported)
            {
                double blueValue = display.GetControlValue(BlueKey);
                SetLastData(LuminanceTypes.Blue, blueValue);
            }
        }
    }

    /// <summary>
    /// Works on the gain controls of the three channels.
    /// </summary>
    public class SetRGBHigh : SetRGB
    {
        public SetRGBHigh(MeasureDataPoint dataPoint, ILUT_PointInfo lutInfo, Grayscale_ControlType activeControls, 
            IOptionsForIO optionData, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, lutInfo, activeControls, optionData, deltaE_Threshold, deltaE_Formula, CalDisplay.RedGainKey,
                  CalDisplay.GreenGainKey, CalDisplay.BlueGainKey, log)
        {
            AssertIsCompleted = false;
        }
    }

    /// <summary>
    /// Works on the cut controls of the three channels and is visible only inside this assembly.
    /// </summary>
    internal class SetRGBLow : SetRGB
    {
        public SetRGBLow(MeasureDataPoint dataPoint, ILUT_PointInfo lutInfo, Grayscale_ControlType activeControls,
            IOptionsForIO optionData, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, lutInfo, activeControls, optionData, deltaE_Threshold, deltaE_Formula, CalDisplay.RedCutKey,
                  CalDisplay.GreenCutKey, CalDisplay.BlueCutKey, log)
        {
            AssertIsCompleted = false;
        }
    }
}
