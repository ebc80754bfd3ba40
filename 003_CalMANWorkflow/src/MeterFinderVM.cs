using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The find-meter dialog: meters are looked for on USB, or on a serial port for the meter
    /// makers chosen (each maker's serial key in the meter list is its bit of the search mask).
    /// The meters found are connected through the context manager.
    /// </summary>
    public class MeterFinderVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public MeterFinderVM(CalAppContext mainAppContext)
        {
            MainAppContext = mainAppContext;
            SerialMeters = mainAppContext.ConfigManager.SupportedMeters.Values
                .Where(info => !string.IsNullOrWhiteSpace(info.SerialKey))
                .GroupBy(info => info.SerialKey)
                .Select(group => new SerialMeterChoice(group.First().Manufacture, group.Key))
                .ToList();
            FoundMeters = new MeterHardwareResponse[0];
        }

        public CalAppContext MainAppContext { get; private set; }

        public List<SerialMeterChoice> SerialMeters { get; private set; }

        public Dictionary<string, int> CommPorts
        {
            get { return MainAppContext.ConfigManager.SerialPorts(true); }
        }

        /// <summary>
        /// The serial port searched; 0 searches every port.
        /// </summary>
        public int SelectedPort { get; set; }

        private bool _Searching;
        public bool Searching
        {
            get { return _Searching; }
            set
            {
                if (_Searching != value)
                {
                    _Searching = value;
                    OnPropertyChanged("Searching");
                }
            }
        }

        public MeterHardwareResponse[] FoundMeters { get; private set; }

        public void UpdateComPorts()
        {
            OnPropertyChanged("CommPorts");
        }

        public void FindMeters()
        {
            SetFound(MainAppContext.TheContextManager.GetMetersUSB());
        }

        public void FindMeters(int manufacturerMask)
        {
            SetFound(MainAppContext.TheContextManager.GetMetersSerial(manufacturerMask, SelectedPort));
        }

        private void SetFound(MeterHardwareResponse[] found)
        {
            FoundMeters = found;
            OnPropertyChanged("FoundMeters");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A meter maker the serial search can look for; Value is its bit of the search mask.
    /// </summary>
    public class SerialMeterChoice
    {
        public SerialMeterChoice(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
        public bool Enabled { get; set; }
    }
}
