/*
 * Asks the display hardware for its firmware version, stores it on the display's Firmware property
 * and returns whether the query succeeded.
 */
using CalAppPlatform;
using Cal.CalIO;

namespace Cal.CalIO
{
    public class Get_Firmware : DisplayHardwareAction
    {
        private string fwVersion = "";
        public Get_Firmware(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override bool DoExecute()
        {
            bool result;
            result = theDisplay.Get_Firmware(out fwVersion);
            // This assignment runs whatever the result, so a failed query still overwrites
            // Firmware with whatever the call wrote to the out parameter.
            theDisplay.Firmware = fwVersion;
            return result;
        }
    }
}
