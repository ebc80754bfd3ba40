/*
 * Resets the display's pre-1D LUT and returns the hardware call's own success value.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Reset_Pre_1D_LUTs : DisplayHardwareAction
    {
        public Reset_Pre_1D_LUTs(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override bool DoExecute()
        {
            return theDisplay.Reset_PRE_1D_LUT();
        }
    }
}
