/*
 * Sets the display's color-space adjustment point control to the value given at construction and
 * always reports success, without checking the value.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Set_Color_Adjustment_Point : DisplayHardwareAction
    {
        private int _adjustmentPoint;

        public Set_Color_Adjustment_Point(DisplayHardwareResponse display, int adjustmentPoint)
            : base(display)
        {
            _adjustmentPoint = adjustmentPoint;
        }

        protected override bool DoExecute()
        {
            theDisplay.SetColorSpaceAdjustmentPointControl(_adjustmentPoint);
            return true;
        }
    }
}
