using System.ComponentModel;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// The colour management controls of one gamut colour on a display: hue, saturation and
    /// luminance where the display has them, and the colour's red, green and blue mix. The values
    /// are the display's current settings; hue, saturation and luminance set here are written to
    /// the display at once and marked dirty.
    /// </summary>
    public class CMS_ControlNode : INotifyPropertyChanged
    {
        readonly CalDisplay display;

        internal CMS_ControlNode(CalDisplay display, GamutColor color, CMS_Description cmsInfo)
        {
            this.display = display;
            Color = color;
            HueEnabled = cmsInfo?.HSL_CMS?.Hue != null;
            SaturationEnabled = cmsInfo?.HSL_CMS?.Sat != null;
            LuminanceEnabled = cmsInfo?.HSL_CMS?.Lum != null;
        }

        public GamutColor Color { get; private set; }
        public bool HueEnabled { get; private set; }
        public bool SaturationEnabled { get; private set; }
        public bool LuminanceEnabled { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsHueDirty { get; private set; }
        public bool IsSaturationDirty { get; private set; }
        public bool IsLuminanceDirty { get; private set; }

        public double Hue
        {
            get
            {
                switch (Color)
                {
                    case GamutColor.Red: return display.RedHue;
                    case GamutColor.Green: return display.GreenHue;
                    case GamutColor.Blue: return display.BlueHue;
                    case GamutColor.Cyan: return display.CyanHue;
                    case GamutColor.Magenta: return display.MagentaHue;
                    case GamutColor.Yellow: return display.YellowHue;
                    default: return 0;
                }
            }
            set
            {
                display.SetGamutHue(Color, value, true);
                IsHueDirty = true;
                OnPropertyChanged("Hue");
                OnPropertyChanged("IsHueDirty");
            }
        }
        public double Saturation
        {
            get
            {
                switch (Color)
                {
                    case GamutColor.Red: return display.RedSaturation;
                    case GamutColor.Green: return display.GreenSaturation;
                    case GamutColor.Blue: return display.BlueSaturation;
                    case GamutColor.Cyan: return display.CyanSaturation;
                    case GamutColor.Magenta: return display.MagentaSaturation;
                    case GamutColor.Yellow: return display.YellowSaturation;
                    default: return 0;
                }
            }
            set
            {
                display.SetGamutSaturation(Color, value, true);
                IsSaturationDirty = true;
                OnPropertyChanged("Saturation");
                OnPropertyChanged("IsSaturationDirty");
            }
        }
        public double Luminance
        {
            get
            {
                switch (Color)
                {
                    case GamutColor.Red: return display.RedLuminance;
                    case GamutColor.Green: return display.GreenLuminance;
                    case GamutColor.Blue: return display.BlueLuminance;
                    case GamutColor.Cyan: return display.CyanLuminance;
                    case GamutColor.Magenta: return display.MagentaLuminance;
                    case GamutColor.Yellow: return display.YellowLuminance;
                    default: return 0;
                }
            }
            set
            {
                display.SetGamutLuminance(Color, value, true);
                IsLuminanceDirty = true;
                OnPropertyChanged("Luminance");
                OnPropertyChanged("IsLuminanceDirty");
            }
        }
        public double Red
        {
            get
            {
                switch (Color)
                {
                    case GamutColor.Red: return display.RedRed;
                    case GamutColor.Green: return display.GreenRed;
                    case GamutColor.Blue: return display.BlueRed;
                    case GamutColor.Cyan: return display.CyanRed;
                    case GamutColor.Magenta: return display.MagentaRed;
                    case GamutColor.Yellow: return display.YellowRed;
                    default: return 0;
                }
            }
        }
        public double Green
        {
            get
            {
                switch (Color)
                {
                    case GamutColor.Red: return display.RedGreen;
                    case GamutColor.Green: return display.GreenGreen;
                    case GamutColor.Blue: return display.BlueGreen;
                    case GamutColor.Cyan: return display.CyanGreen;
                    case GamutColor.Magenta: return display.MagentaGreen;
                    case GamutColor.Yellow: return display.YellowGreen;
                    default: return 0;
                }
            }
        }
        public double Blue
        {
            get
            {
                switch (Color)
                {
                    case GamutColor.Red: return display.RedBlue;
                    case GamutColor.Green: return display.GreenBlue;
                    case GamutColor.Blue: return display.BlueBlue;
                    case GamutColor.Cyan: return display.CyanBlue;
                    case GamutColor.Magenta: return display.MagentaBlue;
                    case GamutColor.Yellow: return display.YellowBlue;
                    default: return 0;
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
