// Stands in for the event upload endpoint that 008 (Util_UploadEndpoint) posts to (Config.Uri, or -u): an HTTPS
// server on loopback that requires a client certificate issued by the test CA (certs/), takes the JSON body of a
// POST, keeps it (<guid>.json) and the file it carries (<guid>.bin, the decoded "blob") in StoreFolder, and answers
// as 008 reads the reply: {"error":0,"delay_for_secs":N} when kept, {"error":E,"error_level":L} when not
// (level 2: the upload is bad, 008 drops it; level 1: try again later, 008 caches it).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UploadEndpoint
{
    public class EndpointServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly X509Certificate2 serverCert;
        private readonly X509Certificate2 caCert;
        private readonly X509Certificate2 intermediateCert;

        public string StoreFolder { get; private set; }
        public int DelayForSecs { get; set; }
        public int Port { get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; } }

        public EndpointServer(int port, string certFolder, string storeFolder)
        {
            this.serverCert = new X509Certificate2(Path.Combine(certFolder, "server.pfx"), "test");
            this.caCert = new X509Certificate2(Path.Combine(certFolder, "ca.pem"));
            this.intermediateCert = new X509Certificate2(Path.Combine(certFolder, "int.pem"));
            this.StoreFolder = storeFolder;
            Directory.CreateDirectory(storeFolder);
            this.listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream(), false, CheckClientCertificate))
            {
                try
                {
                    ssl.AuthenticateAsServer(this.serverCert, true, SslProtocols.Tls12, false);
                    string body = ReadRequestBody(ssl);
                    byte[] reply = Encoding.ASCII.GetBytes(Handle(body));
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(head);
                    ssl.Write(reply);
                    ssl.Flush();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Refused: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The client certificate must chain to the test CA through the test intermediate.
        /// </summary>
        private bool CheckClientCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null)
                return false;
            using (var own = new X509Chain())
            {
                own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                own.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                own.ChainPolicy.ExtraStore.Add(this.intermediateCert);
                own.ChainPolicy.ExtraStore.Add(this.caCert);
                return own.Build(new X509Certificate2(certificate))
                    && own.ChainElements[own.ChainElements.Count - 1].Certificate.Thumbprint == this.caCert.Thumbprint;
            }
        }

        private static string ReadRequestBody(SslStream ssl)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = ssl.ReadByte();
                if (b < 0)
                    throw new IOException("Connection closed in the request head");
                head.Append((char)b);
            }
            string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (!lines[0].StartsWith("POST "))
                throw new IOException("Not a POST: " + lines[0]);
            int length = 0;
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim();
                if (name == "content-length")
                    length = int.Parse(value);
                else if (name == "expect" && value.ToLowerInvariant() == "100-continue")
                    ssl.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            }
            byte[] body = new byte[length];
            for (int read = 0, n; read < length; read += n)
            {
                n = ssl.Read(body, read, length - read);
                if (n <= 0)
                    throw new IOException("Connection closed in the request body");
            }
            return Encoding.ASCII.GetString(body);
        }

        /// <summary>
        /// Checks and keeps one upload; returns the JSON answer.
        /// </summary>
        private string Handle(string body)
        {
            JObject upload;
            try
            {
                upload = JObject.Parse(body);
            }
            catch (Exception)
            {
                return Error(1, 2);
            }
            string guid = (string)upload["guid"];
            if ((string)upload["type"] == null || guid == null || guid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return Error(1, 2);

            byte[] blob = null;
            string blobText = (string)upload["payload"]?["blob"];
            if (blobText != null)
            {
                try
                {
                    blob = Convert.FromBase64String(WebUtility.UrlDecode(blobText));
                }
                catch (FormatException)
                {
                    return Error(2, 2);
                }
                using (var sha = SHA256.Create())
                {
                    string sum = string.Concat(sha.ComputeHash(blob).Select(b => b.ToString("x2")));
                    if ((string)upload["payload"]["blob_checksum_type"] != "sha256" || (string)upload["payload"]["blob_checksum"] != sum)
                        return Error(2, 2);
                }
            }

            try
            {
                if (blob != null)
                    File.WriteAllBytes(Path.Combine(this.StoreFolder, guid + ".bin"), blob);
                File.WriteAllText(Path.Combine(this.StoreFolder, guid + ".json"), body);
            }
            catch (IOException)
            {
                // Could not keep it now: 008 caches it and sends it again later.
                return Error(3, 1);
            }
            Console.WriteLine("Kept " + (string)upload["type"] + " " + guid);
            return "{\"error\":0,\"delay_for_secs\":" + this.DelayForSecs + "}";
        }

        private static string Error(int error, int level)
        {
            return "{\"error\":" + error + ",\"error_level\":" + level + "}";
        }
    }
}
