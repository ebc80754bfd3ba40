/*
 * Uploads JSON event records to an HTTPS endpoint, taking them from an input JSON file, from a
 * binary file wrapped into a JSON record, or from a local cache of earlier uploads that did not go
 * through. Main parses the options, loads an optional client certificate and passes each record to
 * CacheOrSendJsonString, which calls SendJsonString and then deletes, caches or reschedules
 * depending on the result. The registry value ue_delay_time is shared state: it is written after
 * each accepted upload from the server's delay_for_secs, SendJsonString refuses to send before
 * that time, and RescheduleToRunLater starts a hidden, delayed re-run of this executable timed to
 * it. Cached files are drained by SendCachedContents, which stops at the first send that is
 * neither accepted nor rejected.
 */
using CommandLine;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Util_UploadEndpoint
{
    class Program
    {
        /// <summary>
        /// Command-line options. Uri, CertFile and Password fall back to values from Config when
        /// they are not given.
        /// </summary>
        public class Options
        {
            [Option('v', "verbose", Required = false, HelpText = "Set output to verbose messages.")]
            public bool Verbose { get; set; }

            [Option('i', "input", Required = false, HelpText = "Input JSON file to upload to server.")]
            public string InputFile { get; set; }

            [Option('u', "uri", Required = false, HelpText = "URI for endpoint.")]
            public string Uri { get; set; }
            [Option('c', "cert", Required = false, HelpText = "PVK Certificate filename to use.")]
            public string CertFile { get; set; }

            /// <summary>
            /// This value is masked when Main echoes the arguments, whether it is passed as
            /// "--pwd=x" or as a separate value after -p or --pwd.
            /// </summary>
            [Option('p', "pwd", Required = false, HelpText = "PVK certificate password.")]
            public string Password { get; set; }

            [Option('f', "file", Required = false, HelpText = "File to upload to the server.")]
            public string BinaryFile { get; set; }

            [Option('e', "event", Required = false, HelpText = "Event name for this package.")]
            public string EventName { get; set; }
        }

        public string MainRegistryKey = @"HKEY_CURRENT_USER\SOFTWARE\Sample Vendor\Calman";

        /// <summary>
        /// Set once in Main before any upload. CacheOrSendJsonString and SendCachedContents read it
        /// instead of taking the URI as a parameter.
        /// </summary>
        private static string EndpointUri;

        public Program()
        {
        }

        static void Main(string[] args)
        {
            // hideNext is set after each argument is printed, so the argument that follows "-p" is
            // masked. For example, "-p secret" prints "-p" and then "********".
            bool hideNext = false;
            foreach (string s in args)
            {
                if (hideNext || s.StartsWith("--pwd="))
                {
                    Console.WriteLine("********");
                }
                else
                {
                    Console.WriteLine(s);
                }
                hideNext = s == "-p" || s == "--pwd";
            }
            Console.WriteLine("Send data to the endpoint");

            Parser.Default.ParseArguments<Options>(args)
             .WithParsed(o =>
              {
                  if (o.Verbose)
                  {
                      // With verbose on, the Trace listeners are replaced with one that writes to
                      // the console.
                      Trace.Listeners.Clear();
                      Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
                  }

                  EndpointUri = o.Uri ?? Config.Uri;
                  X509Certificate2 cert = null;
                  // The certificate is loaded only when Config supplies a certificate file. The
                  // command-line file and password, when given, take precedence over Config's.
                  if (Config.CertFile != null)
                  {
                      cert = GetCertFromFile(o.CertFile ?? Config.CertFile, o.Password ?? Config.Password);
                  }

                  if (o.BinaryFile != null)
                  {
                      if (o.EventName == null)
                      {
                          Console.WriteLine("Event Name must be specified '-e'");
                          // A return inside this lambda ends the whole run, so the input-file and
                          // cache steps below are skipped as well.
                          return;
                      }
                      if (!File.Exists(o.BinaryFile))
                      {
                          Console.WriteLine("File Not Found:  " + o.BinaryFile);
                          return;
                      }

                      if (!SendBinary(o.BinaryFile, o.EventName, cert))
                      {
                          Console.WriteLine("Failed to upload file: " + o.BinaryFile);
                      }
                  }

                  if (o.InputFile != null)
                  {
                      if (!File.Exists(o.InputFile))
                      {
                          Console.WriteLine("File Not Found:  " + o.InputFile);
                          return;
                      }
                      string jsonContents = File.ReadAllText(o.InputFile);
                      dynamic dynObj = JsonConvert.DeserializeObject(jsonContents);
                      // The type is read before the staging change below. It names the cache file
                      // if the record ends up cached.
                      var ourType = (string)dynObj["type"];
                      try
                      {
                          if (Config.ServerType == "STAGING")
                          {
                              // For a staging server the record is marked as a debug build. The
                              // catch handles records that have no payload object.
                              dynObj["payload"]["debugbuild"] = "1";
                              jsonContents = JsonConvert.SerializeObject(dynObj);
                          }
                      }
                      catch (Exception e)
                      {
                          Console.WriteLine("Unable to write to payload/debugbuild");
                      }
                      CacheOrSendJsonString(o.InputFile, cert, jsonContents, ourType);
                  }

                  // If no command line options specified, try to post cached files.
                  if (o.BinaryFile == null && o.InputFile == null)
                  {
                      // With no file to send, the run only drains the cache. This is the mode that
                      // RescheduleToRunLater relaunches, since it passes no arguments.
                      SendCachedContents(cert);
                  }
              });
        }

        /// <summary>
        /// fileToDelete is the source file. It is removed once the record is accepted, rejected as
        /// invalid, or copied into the cache.
        /// </summary>
        private static void CacheOrSendJsonString(string fileToDelete, X509Certificate2 cert, string jsonString, string ourType)
        {
            var status = SendJsonString(EndpointUri, cert, jsonString);
            if (status == SendJsonStringResult.TryAgainLater)
            {
                CacheJsonContents(fileToDelete, ourType, jsonString);
                // When the send is deferred, the record is cached first and a delayed re-run is
                // then scheduled to send it later.
                RescheduleToRunLater();
            }
            else if (status == SendJsonStringResult.OK || status == SendJsonStringResult.InvalidJsonString)
            {
                try
                {
                    File.Delete(fileToDelete);
                }
                catch { }   // don't care if delete fails.

                // After a successful or rejected send, the pending cached records are tried too,
                // while the server is reachable.
                SendCachedContents(cert);
            }
            else if (status == SendJsonStringResult.ServerError)
            {
                // A network failure caches the record but does not schedule a re-run, so it waits
                // for the next run of the program.
                CacheJsonContents(fileToDelete, ourType, jsonString);
            }
        }

        /// <summary>
        /// Walks every *.json file under the cache folder, subfolders included, and sends each one
        /// in turn. The outer catch reports any error, such as a missing cache folder, without
        /// throwing.
        /// </summary>
        public static void SendCachedContents(X509Certificate2 cert)
        {
            try
            {
                foreach (var eachFile in Directory.EnumerateFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Config.CacheFolder), "*.json", SearchOption.AllDirectories))
                {
                    Console.WriteLine("Uploading file: " + eachFile);
                    var jsonString = File.ReadAllText(eachFile);

                    dynamic dynObj = null;
                    try
                    {
                        dynObj = JsonConvert.DeserializeObject(jsonString);
                    }
                    catch (Exception e)
                    {
                        // A cached file that is not valid JSON is deleted. dynObj stays null, so
                        // the file is not sent.
                        File.Delete(eachFile);
                        Console.WriteLine(e.Message);
                    }

                    if (dynObj != null)
                    {
                        // delete files upon success OR invalid json format. Disregard.
                        var status = SendJsonString(EndpointUri, cert, jsonString);
                        if (status == SendJsonStringResult.OK || status == SendJsonStringResult.InvalidJsonString)
                        {
                            File.Delete(eachFile);
                        }
                        else if (status == SendJsonStringResult.TryAgainLater)
                        {
                            RescheduleToRunLater();
                            // Stopping here leaves this file and the rest in the cache for the
                            // scheduled re-run.
                            break;
                        }
                        else if (status == SendJsonStringResult.ServerError)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Works out how many seconds remain until ue_delay_time and starts a hidden cmd.exe that
        /// waits that long before launching this executable again with no arguments. For example, a
        /// stored value of 1000 at now = 940 gives a delta of 60. A missing or zero value gives 0,
        /// and a time already past is clamped to 0.
        /// </summary>
        public static void RescheduleToRunLater()
        {
            int now = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            int nextRunTime = 0;
            try
            {
                nextRunTime = (int)Microsoft.Win32.Registry.GetValue(Config.RegistryKey, "ue_delay_time", 0);
            }
            catch (Exception e)
            {
                nextRunTime = 0;
            }
            if (nextRunTime == 0)
            {
                nextRunTime = now;
            }
            int delta = nextRunTime - now;
            if (delta < 0)
            {
                delta = 0;
            }

            try
            {
                // schedule again to run later.
                LogToEventViewer($"Scheduling re-run in {delta} second(s).", EventLogEntryType.Information);
                var exePath = Assembly.GetExecutingAssembly().Location;
                // {0} is a double quote, so the empty "" becomes start's window title and the
                // quoted path is the program to run. With exePath C:\x\app.exe and delta 60 the
                // result is: /C timeout /t 60 > nul & start /b "" "C:\x\app.exe".
                string cmd = string.Format("/C timeout /t {2} > nul & start /b {0}{0} {0}{1}{0}", "\"", exePath, delta);
                Process proc = new Process();

                proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
                // for debugging, set WindowStyle to Normal.
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.Arguments = cmd;
                proc.Start();
            }
            catch (Exception e)
            {
                // if we don't re-add, we'll never run again.
            }
        }

        /// <summary>
        /// Returns the SHA-256 digest as lowercase hex, two characters per byte, so always 64
        /// characters.
        /// </summary>
        public static string sha256_hash(byte[] value)
        {
            using (SHA256 hash = SHA256Managed.Create())
            {
                return String.Concat(hash
                  .ComputeHash(value)
                  .Select(item => item.ToString("x2")));
            }
        }

        /// <summary>
        /// Same as the byte overload, but hashes the UTF-8 bytes of the string.
        /// </summary>
        public static string sha256_hash(string value)
        {
            using (SHA256 hash = SHA256Managed.Create())
            {
                return String.Concat(hash
                  .ComputeHash(Encoding.UTF8.GetBytes(value))
                  .Select(item => item.ToString("x2")));
            }
        }

        /// <summary>
        /// Wraps a binary file in a JSON record and sends it through CacheOrSendJsonString, so the
        /// binary file itself is deleted once it is accepted, rejected or cached. It returns true
        /// in every case that does not throw.
        /// </summary>
        private static bool SendBinary(string binaryFile, string eventName, X509Certificate2 cert)
        {
            int now = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

            var fileBlob = File.ReadAllBytes(binaryFile);

            // The file is Base64-encoded and then URL-encoded, so '+', '/' and '=' become %2B, %2F
            // and %3D. The checksum below is taken over the raw bytes, not this text.
            var b64VhacmBlob = WebUtility.UrlEncode(Convert.ToBase64String(fileBlob));
            var nameParts = Path.GetFileNameWithoutExtension(binaryFile).Split('.');
            string lightMeterId = string.Empty;
            string sessionGuid = string.Empty;
            // A file name such as "ABC.1234.bin" yields lid ABC and session GUID 1234. Any other
            // number of dot-separated parts, such as "a.b.c.bin", leaves both empty.
            if (nameParts.Length == 2)
            {
                lightMeterId = nameParts[0];
                sessionGuid = nameParts[1];
            }

            dynamic jsonObject = new JObject();
            jsonObject.type = eventName;
            jsonObject.version = "3";
            jsonObject.guid = System.Guid.NewGuid().ToString();
            jsonObject.timestamp = now;

            jsonObject.payload = new JObject();
            jsonObject["payload"]["timestamp"] = now;
            jsonObject["payload"]["debugbuild"] = "0";

            jsonObject["payload"]["lid"] = lightMeterId;
            jsonObject["payload"]["calibration_session_guid"] = sessionGuid;
            jsonObject["payload"]["blob_checksum_type"] = "sha256";
            jsonObject["payload"]["blob_checksum"] = sha256_hash(fileBlob);
            jsonObject["payload"]["blob"] = b64VhacmBlob;
            string jsonString = JsonConvert.SerializeObject(jsonObject);
            CacheOrSendJsonString(binaryFile, cert, jsonString, eventName);

            return true;
        }

        /// <summary>
        /// Writes the record to the cache folder as {type}-{new GUID}.json and then deletes the
        /// source file. If the write throws, the delete is skipped, so the source file survives.
        /// </summary>
        private static void CacheJsonContents(string fileToDelete, string ourType, string serializedContents)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            folder = Path.Combine(folder, Config.CacheFolder);
            Directory.CreateDirectory(folder);
            try
            {
                // Modify Permissions.
                var info = new DirectoryInfo(folder);
                var security = info.GetAccessControl();
                // Grants the current user full control over the folder, inherited by its
                // subfolders and files, so a later run by this user can read and delete the cached
                // records.
                security.AddAccessRule(new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                info.SetAccessControl(security);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to modify folder permissions");
            }
            try
            {
                // write/delete old file.
                folder = Path.Combine(folder, ourType + "-" + Guid.NewGuid().ToString() + ".json");

                System.IO.File.WriteAllText(folder, serializedContents);
                File.Delete(fileToDelete);
            }
            catch { }   // don't care if delete fails.
        }

        private static X509Certificate2 GetCertFromFile(string certPath, string certPassword)
        {
            // PersistKeySet keeps the private key in the key store rather than discarding it when
            // the certificate object is released.
            return new X509Certificate2(certPath, certPassword, X509KeyStorageFlags.PersistKeySet);
        }

        private static void SendJson(string uri, string filename, X509Certificate2 cert)
        {
            System.Net.WebClient myWebClient = new System.Net.WebClient();
            System.Net.ServicePointManager.Expect100Continue = true;

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            Console.WriteLine("Uploading {0} to {1} ...", filename, uri);
            try
            {
                myWebClient.Headers.Add("Content-Type", "multipart/form-data");

                Console.Write("Resulting Request Headers: ");
                Console.WriteLine(myWebClient.Headers.ToString());
                // responseArray is the response sent by the ASP.NET application.
                byte[] responseArray = myWebClient.UploadFile(uri, "POST", filename);
                Console.WriteLine("\nResponse Received. The contents of the file uploaded are:\n{0}", System.Text.Encoding.ASCII.GetString(responseArray));
            }
            catch (System.Net.WebException e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// A WebClient that attaches the given client certificate to each request it creates, for
        /// mutual TLS.
        /// </summary>
        public class CertificateWebClient : System.Net.WebClient
        {
            private readonly X509Certificate2 certificate;

            public CertificateWebClient(X509Certificate2 cert)
            {
                this.certificate = cert;
            }
            protected override WebRequest GetWebRequest(Uri address)
            {
                var httpWebRequest = (HttpWebRequest)base.GetWebRequest(address);
                httpWebRequest.ClientCertificates.Add(certificate);
                return httpWebRequest;
            }
        }

        /// <summary>
        /// Outcome of a send. OK and InvalidJsonString both lead callers to delete the record,
        /// TryAgainLater leads to caching and a re-run, and ServerError leads to caching or
        /// stopping.
        /// </summary>
        private enum SendJsonStringResult
        {
            OK = 0,
            TryAgainLater = 1,
            InvalidJsonString = 2,
            ServerError = 3,
        }

        /// <summary>
        /// Returns TryAgainLater without any network traffic while the registry's next allowed time
        /// is still in the future. Otherwise it posts the JSON and maps the server's reply or a
        /// WebException to a result.
        /// </summary>
        private static SendJsonStringResult SendJsonString(string uri, X509Certificate2 cert, string json)
        {
            int now = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            int nextRunTime = 0;
            try
            {
                nextRunTime = (int)Microsoft.Win32.Registry.GetValue(Config.RegistryKey, "ue_delay_time", 0);
            }
            catch (Exception e)
            {
                nextRunTime = 0;
            }
            if (nextRunTime > now)
            {
                return SendJsonStringResult.TryAgainLater;
            }

            // If we are here, we should submit.
            var ret = SendJsonStringResult.TryAgainLater;
            try
            {
                var myWebClient = new CertificateWebClient(cert);
                System.Net.ServicePointManager.Expect100Continue = true;

                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                // This callback is process-wide and replaces any earlier one. Only certificates
                // that pass the default chain and name checks, and whose issuer contains the
                // expected CA name, are accepted.
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    // Require a valid chain and host name, then look for the expected CA in the issuer.
                    if (errors != SslPolicyErrors.None)
                        return false;
                    if (certificate.Issuer.Contains("CN=PELBENEX_Intermediate_Apps_CA_2028"))
                        return true;
                    return false;
                };

                myWebClient.Headers.Add("Content-Type", "application/json");

                // responseArray is the response sent by the ASP.NET application.
                var data = Encoding.ASCII.GetBytes(json);
                // Without an explicit method, UploadData sends a POST.
                byte[] responseArray = myWebClient.UploadData(uri, data);
                var responseString = System.Text.Encoding.ASCII.GetString(responseArray);

                dynamic dynObj = JsonConvert.DeserializeObject(responseString);
                int err = dynObj["error"];
                int? errorLevel = dynObj["error_level"];
                if (err == 0)
                {
                    int delay = (int)dynObj["delay_for_secs"];
                    LogToEventViewer($"Server returned success: [delay_for_secs = {delay}].", EventLogEntryType.Information);

                    // Write to registry. Next allowable run.
                    now = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                    // For example, delay_for_secs = 300 at now = 1000 stores 1300. Until then,
                    // calls return TryAgainLater, and a re-run waits about 300 seconds.
                    Microsoft.Win32.Registry.SetValue(Config.RegistryKey, "ue_delay_time", now + delay);
                    ret = SendJsonStringResult.OK;
                }
                else
                {
                    LogToEventViewer($"Server returned error: [error = {err}] [error_level = {(errorLevel.HasValue ? errorLevel.Value.ToString() : "missing")}].", EventLogEntryType.Error);
                    // If the server isn't going to handle this, consider it to bad and not worth sending.
                    if (errorLevel.HasValue && errorLevel.Value >= 2)
                    {
                        ret = SendJsonStringResult.InvalidJsonString;
                    }
                }

                Console.WriteLine("\nResponse Received. \n{0}", responseString);
            }
            catch (System.Net.WebException e)
            {
                LogToEventViewer(e.Message, EventLogEntryType.Error);
                Console.WriteLine(e.ToString());
                // Only a WebException maps to ServerError. This includes TLS failures caused by
                // the validation callback.
                ret = SendJsonStringResult.ServerError;
            }
            return ret;
        }
        /// <summary>
        /// Writes to the Windows Application event log under the source "Application", prefixing
        /// the message with the executable's file name without its extension.
        /// </summary>
        private static void LogToEventViewer(string msg, EventLogEntryType entryType)
        {
            string name = Assembly.GetExecutingAssembly().Location;
            name = Path.GetFileNameWithoutExtension(name);
            msg = $"{name} : {msg}";
            using (EventLog eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Application";
                eventLog.WriteEntry(msg, entryType, 0, 0);
            }
        }
    }
}
