namespace UDP_Discovery
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// ClientBroadcast sends UDP Broadcasts.
    /// Broadcast discovery of network devices is easy when your network is configured idealy
    /// but in more realistic situations there are many devices that have multiple IP interfaces
    /// and will NOT repsond to discovery probes on all of their interfaces.
    /// To work around this deficiency in network device BOOTP and DHCP implementations
    /// ClientBroadcast broadcasts from each of the host's IPv4 addresses. This ensures that semi-broken network devices will
    /// be visible provided that there is a network path from some interface of the 
    /// host towards some interface of the device and that device is semi-functional.
    /// </summary>
    class ClientBroadcast : IDisposable
    {
        readonly ReadOnlyCollection<MyUdpClient> broadcastClients;
        IPEndPoint broadcastEndPoint;

        public ClientBroadcast(int broadcastPort)
        {
            this.broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, broadcastPort);
            IPHostEntry myHost = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress localAddress;
            List<MyUdpClient> clients = new List<MyUdpClient>();
            for (int i = 0; i < myHost.AddressList.Length; i++)
            {
                if (myHost.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    localAddress = myHost.AddressList[i];
                    if (!IPAddress.IsLoopback(localAddress))
                    {
                        try
                        {
                            // Port 0 lets the OS pick a free source port. Replies do not depend on
                            // it, because the responder always answers on the fixed response port.
                            MyUdpClient udpClient = new MyUdpClient(new IPEndPoint(localAddress, 0));
                            clients.Add(udpClient);
                        }
                        catch
                        {
                        }

                    }

                }
            }
            this.broadcastClients = new ReadOnlyCollection<MyUdpClient>(clients);

        }

        public void DoBroadCast(IPAddress ipAddress = null)
        {
            IPEndPoint broadcastPoint = this.broadcastEndPoint;
            // A given address turns the broadcast into a targeted probe on the same port, still
            // sent from every interface socket.
            if (ipAddress != null)
            {
                broadcastPoint = new IPEndPoint(ipAddress, broadcastEndPoint.Port);
            }
            // The responder ignores the payload text; any datagram on the broadcast port draws a
            // reply.
            byte[] sendbuf = Encoding.ASCII.GetBytes("Are you there?");

            foreach (MyUdpClient broadcaster in this.broadcastClients)
            {
                
                try
                {
                    broadcaster.Send(sendbuf, sendbuf.Length, broadcastPoint);
                }
                catch
                {
                }

            }
            string s = string.Join<byte>(", ", sendbuf); 
            Debug.WriteLine("All Sent " + s);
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
                }
                try
                {
                    // Runs on the finalizer path too, so the sockets are closed even when Dispose
                    // is never called.
                    foreach (MyUdpClient udpc in this.broadcastClients)
                        udpc.Close();
                }
                catch
                {
                }
                _disposed = true;
            }

        }

        ~ClientBroadcast()
        {
            Dispose(false);
        }
        #endregion
    }

    public class MyUdpClient : UdpClient
    {
        public MyUdpClient()
            : base()
        {
            Socket s = this.Client;
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
            Debug.WriteLine("Created ZALVINIA_UdpClient");

        }

        public MyUdpClient(IPEndPoint ipLocalEndPoint)
            : base(ipLocalEndPoint)
        {
            Socket s = this.Client;
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
            Debug.WriteLine("Created ZALVINIA_UdpClient");
        }
    }
}
