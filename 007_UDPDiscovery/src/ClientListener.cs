/*
 * Receives discovery replies on a UDP port and turns each one into a ClientFound event. The
 * constructor binds a shared socket to every local address on the response port, and
 * StartRecieveUdpResponses arms the first asynchronous receive. Each completion callback parses
 * the datagram, re-arms the receive and raises the event with the sender's address. The loop runs
 * until Dispose closes the socket; the pending receive then ends with ObjectDisposedException and
 * no new receive is started.
 */
namespace UDP_Discovery
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    public delegate void ClientFoundEventHandler(object sender, ClientFoundEventArg e);

    /// <summary>
    /// ClientListener listens for responses to UDP Broadcasts or Targeted datagrams.
    /// </summary>
    public class ClientListener : IDisposable
    {
        private readonly UdpClient listenerClient;
        private readonly IPEndPoint ListenerEndPoint;
        private bool _disposed = false;
        private List<IPAddress> remoteIPs = new List<IPAddress>();

        public ClientListener(int responsePort)
        {
            this.ListenerEndPoint = new IPEndPoint(IPAddress.Any, responsePort);
            this.listenerClient = new UdpClient();
            // Cleared before Bind so other sockets can bind the same response port.
            this.listenerClient.ExclusiveAddressUse = false;
            this.listenerClient.Client.Bind(this.ListenerEndPoint);
        }

        public event ClientFoundEventHandler ClientFound;

        public void StartRecieveUdpResponses()
        {
            // Each completed receive re-arms itself, so one call keeps the loop running.
            this.listenerClient.BeginReceive(this.RecieveResponse, null);
        }

        private void RecieveResponse(IAsyncResult ar)
        {
            IPEndPoint remoteEndpoint = null;

            byte[] responseBytes;
            // False means the socket was closed, and returning without re-arming ends the receive
            // loop.
            if (!this.TryEndReceive(ar, ref remoteEndpoint, out responseBytes))
                return;

            
            /* Started adding more info to the responses
             * byte [?-23] - ASCII - device Name
             * byte [24-25] - UInt16 - device ID
             * byte [26-27] - UInt16 - device serviceID            
             */

            DiscoveredResponse DiscoveredResponse = new DiscoveredResponse();
            // A reply of 28 bytes or more is read in the layout written by
            // ServerResponder.GetResponseBytes: the name in bytes 0–23, then two UInt16 values
            // read in the machine's byte order. Shorter replies leave Name null and ID and Port at
            // 0.
            if (responseBytes.Length >= 28)
            {

                // Trimming whitespace and then NUL characters removes the zero padding after short
                // names, so "host" followed by 20 zero bytes becomes "host".
                DiscoveredResponse.Name = Encoding.ASCII.GetString(responseBytes, 0, 24).Trim().Trim(new char[] { '\0' });
                DiscoveredResponse.ID = BitConverter.ToUInt16(responseBytes, 24);
                DiscoveredResponse.Port = BitConverter.ToUInt16(responseBytes, 26);

            }
            else
            {
                string name = Encoding.ASCII.GetString(responseBytes);
                name = name.Trim().Trim(new char[] { '\0' });
            }
           
            // Receiving resumes before the event is raised, so subscribers' work does not delay
            // the next datagram.
            this.listenerClient.BeginReceive(this.RecieveResponse, null);
            try
            {
                // A missing endpoint leaves Address null, and the reply is then dropped without an
                // event.
                DiscoveredResponse.Address = remoteEndpoint.Address;
                
            }
            catch
            {
                DiscoveredResponse.Address = null;
            }

            if (DiscoveredResponse.Address != null)
                OnClientFound(DiscoveredResponse);
        }

        [DebuggerNonUserCode] // This is because EndReceive() just throws some exceptions only meant for use in DEBUG builds
        private bool TryEndReceive(IAsyncResult ar, ref IPEndPoint remoteEndpoint, out byte[] receiveBytes)
        {
            receiveBytes = new byte[0];
            try
            {
                receiveBytes = this.listenerClient.EndReceive(ar, ref remoteEndpoint);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        private void OnClientFound(DiscoveredResponse address)
        {
            ClientFoundEventHandler handler = this.ClientFound;
            if (handler != null)
                handler(this, new ClientFoundEventArg(address));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the Dispose() path closes the socket; the finalizer path just marks the
                // object disposed.
                if (disposing)
                {
                    try
                    {

                        listenerClient.Close();
                    }
                    catch { }
                }

                try
                {

                }
                catch { }
                _disposed = true;
            }

        }

        ~ClientListener()
        {
            Dispose(false);
        }
    }

    public class ClientFoundEventArg : EventArgs
    {
        public DiscoveredResponse ClientResponse
        {
            get;
            private set;
        }

        public ClientFoundEventArg(DiscoveredResponse response)
        {
            this.ClientResponse = response;
        }
    }

    public class DiscoveredResponse
    {            

        public string Name { get; set; }

        public int ID { get; set; }

        public int Port { get; set; }

        public IPAddress Address { get; set; }
    }
}
