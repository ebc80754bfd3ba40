// Stands in for the event upload endpoint of 008 (Util_UploadEndpoint): runs EndpointServer until Enter is pressed.
using System;
using System.IO;

namespace UploadEndpoint
{
    class Program
    {
        /// <summary>
        /// UploadEndpoint.exe [port] [store folder] [delay_for_secs]
        /// </summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8443;
            string store = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "received");
            string certs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certs");
            using (var server = new EndpointServer(port, certs, Path.GetFullPath(store)))
            {
                server.DelayForSecs = args.Length > 2 ? int.Parse(args[2]) : 0;
                server.Start();
                Console.WriteLine("Listening on https://127.0.0.1:{0}/ds.php, keeping uploads in {1}; Enter stops.", server.Port, server.StoreFolder);
                Console.ReadLine();
            }
        }
    }
}
