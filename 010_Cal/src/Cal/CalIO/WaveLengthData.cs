/*
 * Holds one spectral sample: a wavelength and its intensity, fixed when it is constructed. It also
 * holds X, Y and Z values that can be set later and that raise PropertyChanged for data bindings.
 * A setter raises no event when the new value equals the stored one.
 */
using System.ComponentModel;

namespace Cal.CalIO
{
    public class WaveLengthData : INotifyPropertyChanged
    {
        public WaveLengthData(double nm, double intensity)
        {
            NM = nm;
            Intensity = intensity;
        }

        /// <summary>
        /// NM and Intensity cannot change after construction, so they raise no change notification.
        /// </summary>
        public double NM { get; private set; }
        public double Intensity { get; private set; }
        private double _X = default;
        public double X
        {
            get
            {
                return _X;
            }
            set
            {
                // NaN never equals itself, so assigning NaN when the value is already NaN still
                // raises the event.
                if (_X != value)
                {
                    _X = value;
                    OnPropertyChanged("X");
                }
            }
        }
        private double _Y = default;
        public double Y
        {
            get
            {
                return _Y;
            }
            set
            {
                if (_Y != value)
                {
                    _Y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        private double _Z = default;
        public double Z
        {
            get
            {
                return _Z;
            }
            set
            {
                if (_Z != value)
                {
                    _Z = value;
                    OnPropertyChanged("Z");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that a subscriber removed on another thread
            // between the check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
