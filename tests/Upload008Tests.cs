using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UploadEndpoint;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// 008 (Util_UploadEndpoint.exe) runs as its own mono process against the loopback stand-in endpoint.
    /// </summary>
    public class Upload008Tests : IDisposable
    {
        private static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string certs = Path.Combine(bin, "certs");
        private static readonly string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Labs\\Calman\\cache");
        private readonly string home = Path.Combine(Path.GetTempPath(), "upload008-" + Guid.NewGuid().ToString("N"));

        public Upload008Tests()
        {
            // 008 runs with HOME here: its HKCU values, and the Mono (btls) trust store holding the test root CA,
            // named by its subject hash (openssl x509 -hash -noout -in ca.pem).
            string trust = Path.Combine(home, ".config", ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            File.Copy(Path.Combine(certs, "ca.pem"), Path.Combine(trust, "d52b6772.0"));
        }

        public void Dispose()
        {
            Directory.Delete(home, true);
        }

        private string Run008(int port, params string[] args)
        {
            var all = new[] { Path.Combine(bin, "Util_UploadEndpoint.exe"), "-u", "https://127.0.0.1:" + port + "/ds.php", "-c", Path.Combine(certs, "client.pfx"), "-p", "test" }.Concat(args);
            var psi = new ProcessStartInfo("mono", string.Join(" ", all.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = home,
            };
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void UploadsFileWithClientCertificate()
        {
            using (var server = new EndpointServer(0, certs, Path.Combine(home, "store")))
            {
                server.Start();
                byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
                string file = Path.Combine(home, "42.session-guid.bin");
                File.WriteAllBytes(file, data);

                Run008(server.Port, "-f", file, "-e", "meter_blob");

                JObject kept = Directory.GetFiles(server.StoreFolder, "*.json").Select(f => JObject.Parse(File.ReadAllText(f)))
                    .Single(j => (string)j["payload"]["lid"] == "42");
                Assert.Equal("meter_blob", (string)kept["type"]);
                Assert.Equal("session-guid", (string)kept["payload"]["calibration_session_guid"]);
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(server.StoreFolder, (string)kept["guid"] + ".bin")));
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void RefusedUploadIsCachedAndSentNextRun()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string guid = Guid.NewGuid().ToString();
            string input = Path.Combine(home, "event.json");
            File.WriteAllText(input, "{\"type\":\"cal_test\",\"version\":\"3\",\"guid\":\"" + guid + "\",\"payload\":{}}");
            Func<bool> cached = () => Directory.GetFiles(cache, "cal_test-*.json").Any(f => File.ReadAllText(f).Contains(guid));

            Run008(port, "-i", input);
            Assert.False(File.Exists(input));
            Assert.True(cached());

            using (var server = new EndpointServer(port, certs, Path.Combine(home, "store")))
            {
                server.Start();
                Run008(port);
                Assert.True(File.Exists(Path.Combine(server.StoreFolder, guid + ".json")));
                Assert.False(cached());
            }
        }

        [Fact]
        public void MissingInputFileIsReported()
        {
            string missing = Path.Combine(home, "missing.json");
            Assert.Contains("File Not Found:  " + missing, Run008(1, "-i", missing));
        }
    }
}
