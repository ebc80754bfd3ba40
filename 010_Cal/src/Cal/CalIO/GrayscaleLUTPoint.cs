using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// One point of a display's grayscale LUT. Its values are the display's current settings at
    /// the point's level, so they follow every change made through the display.
    /// </summary>
    public class GrayscaleLUTPoint : INotifyPropertyChanged
    {
        readonly CalDisplay display;

        public GrayscaleLUTPoint(CalDisplay display, ILUT_PointInfo rgbInfo, ILUT_PointInfo lumaInfo)
        {
            this.display = display;
            RGB_Info = rgbInfo;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ILUT_PointInfo RGB_Info { get; private set; }
        public int BitLevel { get { return RGB_Info.Bit; } }

        public double Red { get { return display.GetRed(BitLevel); } }
        public double Green { get { return display.GetGreen(BitLevel); } }
        public double Blue { get { return display.GetBlue(BitLevel); } }
        public double Luma { get { return display.GetGamma(BitLevel); } }

        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
