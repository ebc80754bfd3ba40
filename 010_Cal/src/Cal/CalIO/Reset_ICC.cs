/*
 * Resets the display's ICC state and reports success; DoExecutePublic makes the same call and can
 * be invoked directly.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Reset_ICC : DisplayHardwareAction
    {
        public Reset_ICC(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override bool DoExecute()
        {
            theDisplay.ResetICC();
            return true;
        }

        public bool DoExecutePublic()
        {
            theDisplay.ResetICC();
            return true;
        }
    }
}
