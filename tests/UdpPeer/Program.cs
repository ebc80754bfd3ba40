using System;
using System.Threading;
using UDP_Discovery;

namespace UdpPeer
{
    /// <summary>
    /// Test helper for Udp007Tests, run with `ip netns exec`:
    /// UdpPeer.exe respond BROADCASTPORT RESPONSEPORT SERVICEID   (answers until stdin closes)
    /// UdpPeer.exe survey BROADCASTPORT RESPONSEPORT SERVICEID TIMEOUTMS
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            int broadcastPort = int.Parse(args[1]), responsePort = int.Parse(args[2]);
            ushort serviceId = ushort.Parse(args[3]);
            if (args[0] == "respond")
            {
                new ServerResponder(broadcastPort, responsePort, serviceId);
                Console.WriteLine("ready");
                Console.In.ReadToEnd();
                return;
            }
            using (var surveyor = new Surveyor(broadcastPort, responsePort) { ClientServiceID = serviceId })
            using (var found = new ManualResetEvent(false))
            {
                surveyor.ClientFound += (s, e) => found.Set();
                surveyor.StartSurvey();
                Console.WriteLine("ClientFound " + found.WaitOne(int.Parse(args[4])));
                foreach (HostInfo host in surveyor.ClientsFound)
                {
                    Console.WriteLine("host {0} {1} {2} {3} {4}", host.HostName, host.IpString, host.ID, host.Port, host.IsLocal);
                    Console.WriteLine("FindDevices " + surveyor.FindDevices(host.IpString, 500));
                }
            }
        }
    }
}
