/*
 * Sends minimum, current and maximum brightness in nits to the display through
 * SetAbsoluteBrightness and always reports success; the three values pass through unchanged, with
 * no range checks here.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Set_Absolute_Brightness : DisplayHardwareAction
    {
        private int _minNits;
        private int _curNits;
        private int _maxNits;

        public Set_Absolute_Brightness(DisplayHardwareResponse display, int minNits, int curNits, int maxNits)
            : base(display)
        {
            _minNits = minNits;
            _curNits = curNits;
            _maxNits = maxNits;
        }

        protected override bool DoExecute()
        {
            theDisplay.SetAbsoluteBrightness(_minNits, _curNits, _maxNits);
            return true;
        }
    }
}
