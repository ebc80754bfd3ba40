/*
 * Runs device discovery by pairing a ClientBroadcast, which sends probes, with a ClientListener,
 * which receives replies. The constructor starts listening at once. StartSurvey broadcasts from
 * every interface, and FindDevices probes one address and waits. Each reply passes through
 * listener_ClientFound, which filters by ClientServiceID, builds a HostInfo, skips addresses
 * already listed and publishes a new list through ClientsFound, raising PropertyChanged and then
 * ClientFound.
 */
namespace UDP_Discovery
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Threading;

    public class Surveyor : INotifyPropertyChanged, IDisposable
    {
        private readonly ClientBroadcast broadcaster;
        private readonly ClientListener listener;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ClientFound;

        /// <summary>
        /// -1, or any negative value, accepts replies with any service port.
        /// </summary>
        private int _ClientServiceID = -1;
        public int ClientServiceID
        {
            get { return this._ClientServiceID; }
            set
            {
                if (value != this._ClientServiceID)
                {
                    this._ClientServiceID = value;
                    OnPropertyChanged("ClientServiceID");
                    // Changing the filter discards earlier results, and that also raises a
                    // ClientsFound change.
                    this.ClientsFound = new List<HostInfo>();
                }
            }
        }

        private List<HostInfo> _ClientsFound = new List<HostInfo>();
        public List<HostInfo> ClientsFound
        {
            get { return this._ClientsFound; }
            set
            {
                // This is a reference comparison, so only assigning a different list instance
                // raises PropertyChanged; adding to the current list raises nothing.
                if (value != this._ClientsFound)
                {
                    this._ClientsFound = value;
                    OnPropertyChanged("ClientsFound");
                }
            }
        }

        public Surveyor(int broadcastPort, int responsePort)
        {
            this.broadcaster = new ClientBroadcast(broadcastPort);
            this.listener = new ClientListener(responsePort);
            this.listener.ClientFound += new ClientFoundEventHandler(listener_ClientFound);
            this.listener.StartRecieveUdpResponses();
        }

        void listener_ClientFound(object sender, ClientFoundEventArg e)
        {
            // Runs inside the listener's receive callback. Example: with ClientServiceID 5, a
            // reply whose Port is 7 is ignored, while with -1 every reply passes.
            if (e.ClientResponse != null && (this.ClientServiceID < 0 || e.ClientResponse.Port == this.ClientServiceID))
            {

                HostInfo hostInfo;

                try
                {
                    hostInfo = new HostInfo(e.ClientResponse);
                }
                catch
                {
                    // A failing HostInfo constructor leaves a default value whose IpString is
                    // null, so the reply is dropped below.
                    hostInfo = new HostInfo();
                }
                if (hostInfo.IpString != null)
                {
                    // Addresses already in the list are skipped, so repeated replies from one
                    // device add it only once.
                    if ((this.ClientServiceID < 0 || e.ClientResponse.Port == this.ClientServiceID))
                        if (!this.ClientsFound.Any(host => host.IpString == e.ClientResponse.Address.ToString()))
                        {

                            // A copy is built and assigned so that the setter sees a new instance
                            // and notifies; local hosts go to the front.
                            List<HostInfo> newClientsFound = new List<HostInfo>(this.ClientsFound);

                            if (hostInfo.IsLocal)
                                newClientsFound.Insert(0, hostInfo);
                            else
                                newClientsFound.Add(hostInfo);

                            this.ClientsFound = newClientsFound;
                            OnClientFound();
                        }

                }
            }
        }



        public void StartSurvey()
        {
            this.broadcaster.DoBroadCast();
        }

        /// <summary>
        /// Returns false for an unparsable address. Otherwise it is true if ClientsFound changes
        /// within the timeout. Any change counts; a host already listed changes nothing, so the
        /// wait runs to the timeout and it counts as found.
        /// </summary>
        public bool FindDevices(string ipAddress, int timeoutMillis)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address))
            {
                return false;
            }

            AutoResetEvent ev = new AutoResetEvent(false);
            PropertyChangedEventHandler handler = null;
            // Declared first so the lambda can remove itself on the first ClientsFound change,
            // then set the event to wake the waiting caller.
            handler = (sender, args) =>
            {
                if (args.PropertyName == "ClientsFound")
                {
                    this.PropertyChanged -= handler;
                    ev.Set();
                }
            };
            // Subscribed before the probe is sent so that a fast reply is not missed.
            this.PropertyChanged += handler;
            broadcaster.DoBroadCast(address);
            bool retVal = ev.WaitOne(timeoutMillis);

            if (!retVal)
            {
                // On timeout the handler never ran, so it is removed here.
                this.PropertyChanged -= handler;
            }

            return retVal || this.ClientsFound.Any(host => host.IpString == address.ToString());
        }

        protected void OnClientFound()
        {
            var handler = this.ClientFound;
            if (handler != null)
                handler(this, new EventArgs());

        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Dispose
        bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Only explicit disposal closes the broadcaster's and listener's sockets; the
                    // finalizer path just marks the object disposed.
                    this.broadcaster.Dispose();
                    this.listener.Dispose();
                }

                _disposed = true;
            }

        }

        ~Surveyor()
        {
            Dispose(false);
        }
        #endregion
    }
}
