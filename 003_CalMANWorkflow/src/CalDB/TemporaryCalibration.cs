using System.ComponentModel;

namespace Cal.CalDB
{
    /// <summary>
    /// The calibration session in progress: who calibrates (identity, calibrator), for whom
    /// (client, location) and what (workstation, display).
    /// </summary>
    public class TemporaryCalibration : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _Name;
        public string Name { get { return _Name; } set { Set(ref _Name, value, "Name"); } }

        private IIdentity _Identity;
        public IIdentity Identity { get { return _Identity; } set { Set(ref _Identity, value, "Identity"); } }

        private object _Calibrator;
        public object Calibrator { get { return _Calibrator; } set { Set(ref _Calibrator, value, "Calibrator"); } }

        private object _Client;
        public object Client { get { return _Client; } set { Set(ref _Client, value, "Client"); } }

        private IAddress _Location;
        public IAddress Location { get { return _Location; } set { Set(ref _Location, value, "Location"); } }

        private IWorkstation _Workstation;
        public IWorkstation Workstation { get { return _Workstation; } set { Set(ref _Workstation, value, "Workstation"); } }

        private IDisplays _Display;
        public IDisplays Display { get { return _Display; } set { Set(ref _Display, value, "Display"); } }

        void Set<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
