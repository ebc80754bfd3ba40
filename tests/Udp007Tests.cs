using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace CalTests
{
    /// <summary>
    /// 007 skips loopback addresses, so its two ends run in two network namespaces joined by a veth pair
    /// (192.0.2.0/24, TEST-NET-1, present only inside them), each through tests/UdpPeer.
    /// </summary>
    public class Udp007Tests
    {
        private static readonly string peer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UdpPeer.exe");
        private readonly ITestOutputHelper output;

        public Udp007Tests(ITestOutputHelper output)
        {
            this.output = output;
        }

        private static int Ip(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private static Process StartPeer(string ns, string hostName, string args)
        {
            var psi = new ProcessStartInfo("ip", $"netns exec {ns} unshare --uts sh -c \"hostname {hostName}; exec mono {peer} {args}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(psi);
        }

        [Fact]
        public void SurveyorFindsResponderAcrossNamespaces()
        {
            if (!File.ReadAllLines("/proc/self/status").Any(l => l.StartsWith("Uid:") && l.Split('\t')[2] == "0"))
            {
                output.WriteLine("Skipped: network namespaces need root.");
                return;
            }
            string id = (Process.GetCurrentProcess().Id % 100000).ToString();
            string a = "c7a" + id, b = "c7b" + id;
            Process responder = null;
            try
            {
                foreach (string cmd in new[] { $"netns add {a}", $"netns add {b}", $"link add {a} type veth peer name {b}",
                    $"link set {a} netns {a}", $"link set {b} netns {b}",
                    $"-n {a} addr add 192.0.2.1/24 brd + dev {a}", $"-n {b} addr add 192.0.2.2/24 brd + dev {b}",
                    $"-n {a} link set {a} up", $"-n {b} link set {b} up" })
                    Assert.Equal(0, Ip(cmd));
                // The surveyor looks up its own addresses by host name: `ip netns exec` mounts this file as /etc/hosts.
                Directory.CreateDirectory("/etc/netns/" + a);
                File.WriteAllText($"/etc/netns/{a}/hosts", "192.0.2.1 cal-surveyor\n");

                responder = StartPeer(b, "cal-responder", "respond 47000 47001 7");
                Assert.Equal("ready", responder.StandardOutput.ReadLine());
                using (var surveyor = StartPeer(a, "cal-surveyor", "survey 47000 47001 7 5000"))
                {
                    string[] lines = surveyor.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal(new[] { "ClientFound True", "host cal-responder 192.0.2.2 7 7 False", "FindDevices True" }, lines);
                }
            }
            finally
            {
                if (responder != null && !responder.HasExited)
                    responder.Kill();
                Ip($"netns del {a}");
                Ip($"netns del {b}");
                if (Directory.Exists("/etc/netns/" + a))
                    Directory.Delete("/etc/netns/" + a, true);
            }
        }
    }
}
