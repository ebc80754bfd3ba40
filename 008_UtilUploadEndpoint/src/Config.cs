/*
 * Holds fixed settings as static read-only string properties: service endpoints, a build code,
 * certificate file and password, a lifetime, server type, a registry key path and a cache folder.
 * Each getter returns a constant, so nothing is stored or computed.
 */
using System;
using Microsoft.Win32;

namespace Util_UploadEndpoint
{
    class Config
    {
        public static string Uri { get { return "https://rep2.northwindlabs.example/ds.php"; } }
        public static string ShortLinkRequestsUri { get { return "https://rep3.northwindlabs.example/urls.php"; } }
        public static string ShortLinksBaseUri { get { return "https://calman.example"; } }
        public static string BuildCode { get { return "calman-CAL-R2026-07-28-1151-31"; } }
        public static string Password { get { return "<PASSWORD>"; } }
        public static string CertFile { get { return "client_app.pfx"; } }
        /// <summary>
        /// Seconds as text: 365 × 86400 = 31536000.
        /// </summary>
        public static string TTL { get { return "31536000"; } } //1 Year
        public static string ServerType { get { return "PRODUCTION"; } }
        /// <summary>
        /// Full key path beginning with the hive name, the form Registry.GetValue and SetValue
        /// accept.
        /// </summary>
        public static string RegistryKey { get { return @"HKEY_CURRENT_USER\SOFTWARE\Northwind Labs, Inc\Calman"; } }
        /// <summary>
        /// Relative path with no drive or root.
        /// </summary>
        public static string CacheFolder { get { return "Northwind Labs\\Calman\\cache"; } }
    }
}
