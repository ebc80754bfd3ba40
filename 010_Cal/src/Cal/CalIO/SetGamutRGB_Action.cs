/*
 * Sets one gamut color's RGB values on the display. The color, the three values and the update-now
 * flag are stored at construction and passed to SetGamutRGB, whose result becomes the action's
 * result. The two constructors differ only in the display type handed to the base.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class SetGamutRGB_Action : DisplayHardwareAction
    {
        private double Red;
        private double Green;
        private double Blue;
        private GamutColor _Color;
        private bool _UpdateNow;

        public SetGamutRGB_Action(DisplayHardwareResponse display, double red, double green, double blue, GamutColor color, bool updateNow) : base(display)
        {
            Red = red;
            Green = green;
            Blue = blue;
            _Color = color;
            _UpdateNow = updateNow;
        }

        internal SetGamutRGB_Action(CalDisplay display, double red, double green, double blue, GamutColor color, bool updateNow) : base(display)
        {
            Red = red;
            Green = green;
            Blue = blue;
            _Color = color;
            _UpdateNow = updateNow;
        }

        protected override bool DoExecute()
        {
            return theDisplay.SetGamutRGB(_Color, Red, Green, Blue, _UpdateNow);
        }
    }
}
