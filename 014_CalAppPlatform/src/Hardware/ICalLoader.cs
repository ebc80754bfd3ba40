using System;

namespace CalAppPlatform
{
    /// <summary>
    /// The engine's loader: the loaded configuration, its logging level, licences, serial ports and the
    /// engine's own encryption of the application's data.
    /// </summary>
    public interface ICalLoader : ICalLicensing, ICalQuerySerialPorts, IDisposable
    {
        string LoaderXMLPath { get; }
        string UserName { get; }
        int LogLevel { get; set; }
        string Version { get; }
        byte[] EncryptObject(string passphrase, string signature, string key, string buffer);
        string DecryptObject(string passphrase, string signature, string key, byte[] buffer);
        byte[] DecryptData(string secureKeyId, byte[] buffer);
    }
}
