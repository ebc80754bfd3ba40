/*
 * Holds one hue, saturation or brightness value for a gamut colour and, on Execute, passes it with
 * the update-now flag to the matching display setter.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    internal class SetHSBCommand : IDisplayIOCommand
    {
        private double _Value;
        private HSB _Control ;
        private GamutColor _Color;
        private bool _UpdateNow;

        public SetHSBCommand(double value, HSB control, GamutColor color, bool updateNow)
        {
            _Value = value;
            _Control = control;
            _Color = color;
            _UpdateNow = updateNow;
        }

        public void Execute(CalDisplay display)
        {
            // Brightness goes to SetGamutLuminance; an HSB value with no case here leaves the
            // display unchanged.
            switch (_Control)
            {
                case HSB.Hue:
                    display.SetGamutHue(_Color, _Value, _UpdateNow);
                    break;
                case HSB.Saturation:
                    display.SetGamutSaturation(_Color, _Value, _UpdateNow);
                    break;
                case HSB.Brightness:
                    display.SetGamutLuminance (_Color, _Value, _UpdateNow);
                    break;
            }
        }

        public bool IsLongRunning { get { return false; } }


    }
}
