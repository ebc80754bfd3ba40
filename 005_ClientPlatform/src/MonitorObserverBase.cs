using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// Keeps the list of attached monitors and which one is being worked on.
    /// </summary>
    public abstract class MonitorObserverBase : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        private IMonitor currentMonitor;
        private bool initialCMS_State;

        protected MonitorObserverBase()
        {
            AvailableMonitors = new List<IMonitor>();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when monitors were found again or their set changed.</summary>
        public event System.EventHandler AvailableMonitorsChanged;

        public List<IMonitor> AvailableMonitors { get; private set; }

        public IMonitor CurrentMonitor
        {
            get { return currentMonitor; }
            set
            {
                currentMonitor = value;
                OnPropertyChanged("CurrentMonitor");
            }
        }

        /// <summary>Whether colour management is on for the monitors; setting it switches each monitor's CMS.</summary>
        public bool InitialCMS_State
        {
            get { return initialCMS_State; }
            set
            {
                initialCMS_State = value;
                foreach (var monitor in AvailableMonitors)
                {
                    if (monitor.CMS != null)
                        monitor.CMS.UserCMSEnabled = value;
                }
                OnPropertyChanged("InitialCMS_State");
            }
        }

        /// <summary>
        /// Sets each monitor's colour management to the stored state again (the driver drops it on
        /// resume) and tells the listeners the monitors were renewed.
        /// </summary>
        public virtual void ResetMonitors()
        {
            InitialCMS_State = initialCMS_State;
            AvailableMonitorsChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>Loads each monitor's current preset (ramp and matrix) into it again.</summary>
        public void ReApplyLUTs(int delayMs)
        {
            foreach (var monitor in AvailableMonitors)
            {
                if (monitor.CMS != null && monitor.CurrentProfile != null)
                    monitor.CurrentProfile.Select(false, delayMs);
            }
        }

        public virtual void Dispose()
        {
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
