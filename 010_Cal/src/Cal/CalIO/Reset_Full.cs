/*
 * Reinitializes the display's LUT and CMS through Init_LUT_CMS and always reports success.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Reset_Full : DisplayHardwareAction
    {
        public Reset_Full(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override bool DoExecute()
        {
            theDisplay.Init_LUT_CMS();
            return true;
        }
    }
}
