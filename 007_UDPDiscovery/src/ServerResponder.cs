/*
 * Answers discovery probes. The constructor binds a reusable UDP socket to every local address on
 * the broadcast port and starts an asynchronous receive loop. Each received datagram, whatever its
 * content, triggers a 28-byte reply sent from a new socket to the sender's address on the response
 * port, and the receive is then re-armed. The reply holds this host's name and the service ID, in
 * the layout ClientListener reads. GetMessageString and the static SendResponse handle
 * STX/ETX-framed text and single-byte acknowledgements.
 */
namespace UDP_Discovery
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Byte values used as frame markers and as one-byte replies.
    /// </summary>
    public enum Values : byte
    {
        STX = 2,
        ETX = 3,
        ACK = 6,
        NAK = 15
    }

    public class ServerResponder
    {
        private readonly int BroadcastPort;
        private readonly int BroadcaseResponsePort;
        private readonly ushort ServiceID;
        IPEndPoint localEndPoint;

        public ServerResponder(int broadcastPort, int broadcaseResponsePort, ushort serviceID)
        {
            this.BroadcastPort = broadcastPort;
            this.BroadcaseResponsePort = broadcaseResponsePort;
            this.ServiceID = serviceID;

            this.localEndPoint = new IPEndPoint(IPAddress.Any, this.BroadcastPort);

            StartListening();
        }

        private void StartListening()
        {
            UdpClient listenerClient = new UdpClient();
            listenerClient.ExclusiveAddressUse = false;
            // ReuseAddress lets several sockets on one machine share the broadcast port.
            listenerClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listenerClient.Client.Bind(this.localEndPoint);
            listenerClient.BeginReceive(this.BeginReceive, listenerClient);
        }

        private void BeginReceive(IAsyncResult ar)
        {
            // The socket travels in AsyncState, so no field has to hold it.
            UdpClient listenerClient = ar.AsyncState as UdpClient;
            IPEndPoint remoteEndpoint = null;
            try
            {
                byte[] messageBytes = listenerClient.EndReceive(ar, ref remoteEndpoint);

                string message = Encoding.ASCII.GetString(messageBytes);
                // The reply goes to the sender's address, but on the configured response port
                // rather than the port the probe came from.
                this.SendResponse(remoteEndpoint);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("Exception occured [BRe]");
            }
            // Re-armed even after a failed receive, so one bad datagram does not stop the
            // answering.
            if (listenerClient != null)
                listenerClient.BeginReceive(this.BeginReceive, listenerClient);
        }

        private void SendResponse(IPEndPoint remoteEndpoint)
        {
            IPAddress address = null;
            try
            {
                address = remoteEndpoint.Address;
            }
            catch
            {
                address = null;
            }
            
            if (address != null)
            {
                try
                {
                    byte[] sendbuf = GetResponseBytes();
                   
                    IPEndPoint udpEndpoint = new IPEndPoint(address, this.BroadcaseResponsePort);
                    UdpClient replyClient = new UdpClient();
                    replyClient.ExclusiveAddressUse = false;
                    // Connect fixes the destination so that Send needs no endpoint; each reply
                    // uses its own socket, closed right after sending.
                    replyClient.Connect(udpEndpoint);
                    replyClient.Send(sendbuf, sendbuf.Length);
                    replyClient.Close();
                }
                catch
                {
                }
            }
        }


        private byte[] GetResponseBytes()
        {
            /*  Started adding more info to the responses
            * byte [0...23] - ASCII - device Name
            * byte [24...25] - UInt16 - device ID
            * byte [26...27] - UInt16 - device service port
            */


            byte[] buffer = new byte[28];
            byte[] nameBytes = Encoding.ASCII.GetBytes(Dns.GetHostName());
            // Names longer than 24 bytes are cut at 24; shorter ones leave the rest zero, which
            // ClientListener trims away.
            Array.Copy(nameBytes, 0, buffer, 0, nameBytes.Length > 24 ? 24 : nameBytes.Length);
            byte[] service = BitConverter.GetBytes(this.ServiceID);
            // The service ID fills both the ID field and the port field, so ClientListener reports
            // it as both ID and Port, and Surveyor filters on Port.
            Array.Copy(service, 0, buffer, 24, 2);
            Array.Copy(service, 0, buffer, 26, 2);
            return buffer;
        }

        public static string GetMessageString(byte[] buffer)
        {
            string message = "";
            try
            {
                int ixS = Array.IndexOf(buffer, (byte)Values.STX);
                int ixE = Array.IndexOf(buffer, (byte)Values.ETX);
                // Example: for bytes 02 'H' 'i' 03, ixS is 0 and ixE is 3, so msgLen is 2 and "Hi"
                // is copied from index 1. A missing ETX makes ixE -1 and gives an empty result.
                int msgLen = (ixE - 1) - ixS;
                if (msgLen > 0)
                {
                    byte[] message_buf = new byte[msgLen];
                    Array.Copy(buffer, ixS + 1, message_buf, 0, msgLen);
                    message = Encoding.ASCII.GetString(message_buf);
                }
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("Exception occured [ACKR]");
            }
            return message;
        }

        private static void SendResponse(Socket handler, bool confirm)
        {
            byte[] buffer = new byte[1];
            // Sends one ACK or NAK byte, with NoDelay set so it goes out without waiting to be
            // combined with later data.
            buffer[0] = (byte)(confirm ? Values.ACK : Values.NAK);
            try
            {
                handler.NoDelay = true;
                handler.Send(buffer);
            }
            catch
            {
            }
        }
    }
    public class StateObject
    {
        public Socket workSocket = null;
        public const int BufferSize = 256;
        public const int PortNum = 2100;
        public byte[] buffer = new byte[BufferSize];

        public void ClearBuffer()
        {
            // Swaps in a new zeroed array of BufferSize bytes rather than clearing the old one.
            this.buffer = new byte[BufferSize];
        }
    }
}
