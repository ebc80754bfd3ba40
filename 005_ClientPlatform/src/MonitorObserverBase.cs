using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// Keeps the list of attached monitors and which one is being worked on.
    /// </summary>
    public abstract class MonitorObserverBase
    {
        protected MonitorObserverBase()
        {
            AvailableMonitors = new List<IMonitor>();
        }

        public List<IMonitor> AvailableMonitors { get; private set; }

        public IMonitor CurrentMonitor { get; set; }
    }
}
