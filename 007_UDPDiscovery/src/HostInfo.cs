/*
 * Builds a display record for a discovered device from a DiscoveredResponse. The device is marked
 * local when its address matches one of this host's own addresses. The name comes from the reply,
 * falling back to reverse DNS and then to "Unknown". The response must carry a non-null Address.
 */
namespace UDP_Discovery
{
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;

    public struct HostInfo
    {
        public string HostName { get; private set; }
        public string IpString { get; private set; }
        public bool IsLocal { get; private set; }
        public int ID { get; private set; }
        public int Port { get; private set; }

        public HostInfo(DiscoveredResponse response)
            : this()
        {

            IPAddress[] myAddresses = Dns.GetHostAddresses(Dns.GetHostName());

            foreach (var localAddress in myAddresses)
            {
                // Compared as strings so that equal addresses held in different IPAddress
                // instances still match.
                if (localAddress.ToString() == response.Address.ToString())
                {
                    this.IsLocal = true;
                    break;
                }

            }
            // Only an empty or whitespace name leads to the DNS lookup.
            if (!string.IsNullOrWhiteSpace(response.Name))
            {
                this.HostName = response.Name;
            }
            else
            {
                IPHostEntry hostInfo = TryResolveIPHost(response);
                if (hostInfo != null)
                    this.HostName = hostInfo.HostName;
                else
                    this.HostName = "Unknown";
            }
            
            
            
            this.IpString = response.Address.ToString();
            this.ID = response.ID;
            this.Port = response.Port;
        }

        [DebuggerNonUserCode]
        // This is because Dns.GetHostEntry() can throw a SocketException when trying to 
        // resolve a hostname with an unknown IP address
        private static IPHostEntry TryResolveIPHost(DiscoveredResponse response)
        {
            // Stays null when the reverse lookup throws SocketException, which the caller turns
            // into "Unknown".
            IPHostEntry hostInfo = null; ;
            try
            {
                hostInfo = Dns.GetHostEntry(response.Address);
            }
            catch (SocketException)
            {
            }
            return hostInfo;
        }
    }
}
