// Stands in for the engine's Loader coclass (CALMANV5Lib.Loader): loads the loader file, keeps the run
// counters, the log level and log path and writes the log, and lists the serial ports. It holds no licence
// (adding one is refused) and cannot encrypt or decrypt anything.
using System;
using System.IO;
using System.IO.Ports;

namespace CALMANV5Lib
{
    public class Loader
    {
        const int ErrorNoFile = 2;
        readonly object logLock = new object();
        uint startCounter, endCounter, reportCounter;
        DateTime startTime, endTime, reportTime;
        DateTime runtime = DateTime.Now;
        string logPath;

        public int LogLevel { get; private set; }
        public string Version => typeof(Loader).Assembly.GetName().Version.ToString();
        public string LicenseDevices => string.Empty;
        public string ClientLicenses => string.Empty;
        public int SerialPorts => SerialPort.GetPortNames().Length;
        public string SerialPortsEx => string.Join(",", SerialPort.GetPortNames());

        /// <summary>The time the loader runs at, in whole seconds since 2000-01-01.</summary>
        public void SetRuntime(uint seconds) { runtime = new DateTime(2000, 1, 1).AddSeconds(seconds); }

        public int LoadV4(string loaderPath, string userName) => File.Exists(loaderPath) ? 1 : ErrorNoFile;

        public uint get_StartCounter(ref string timestamp) { timestamp = Stamp(startTime); return startCounter; }
        public uint get_EndCounter(ref string timestamp) { timestamp = Stamp(endTime); return endCounter; }
        public uint get_ReportCounter(ref string timestamp) { timestamp = Stamp(reportTime); return reportCounter; }
        public void StartCounterInc() { startCounter++; startTime = runtime; }
        public void EndCounterInc() { endCounter++; endTime = runtime; }
        public void ReportCounterInc() { reportCounter++; reportTime = runtime; }

        /// <summary>Reads no feature file: those are the engine's encoded data.</summary>
        public string ReadFeatures(string catFilePath) => string.Empty;

        // No licence is held and none can be added.
        public int LicenseAdd(string license, string serialNumber) => 0;
        public string get_LicenseEnum(string serialNumber) => string.Empty;
        public void LicenseErase(string serialNumber) { }
        public string get_LicenseInformation(string serialNumber) => string.Empty;
        public string get_LicenseLicenses(string serialNumber) => string.Empty;

        // The engine's encryption is not available: every step answers that it cannot (0).
        public int SetCryptoObject(string sectionName, uint length) => 0;
        public int GetCryptoObject(string sectionName, uint length) => 0;
        public int EncryptCryptoObject(string passphrase, string signature, string key, out uint length) { length = 0; return 0; }
        public int DecryptCryptoObject(string passphrase, string signature, string key, out uint length) { length = 0; return 0; }
        public int SetCounterInc(string passphrase, string signature, string key, out uint length) { length = 0; return 0; }
        public int GetCounterInc(string passphrase, string signature, string key, out uint length) { length = 0; return 0; }

        public int SetLogLevel(int level) { LogLevel = level; return 1; }
        public void SetLogPath(string path) { logPath = path; }
        public void WriteLog(string device, string message) { Write("", device, message); }
        public void WriteLogError(string device, string message) { Write("ERROR ", device, message); }

        void Write(string kind, string device, string message)
        {
            if (string.IsNullOrEmpty(logPath) || !Directory.Exists(logPath)) return;
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(logPath, "Loader.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {kind}{device}: {message}{Environment.NewLine}");
            }
        }

        static string Stamp(DateTime time) => time == default(DateTime) ? string.Empty : time.ToString("o");
    }
}
