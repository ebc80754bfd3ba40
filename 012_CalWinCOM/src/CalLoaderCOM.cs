/*
 * Wraps one COM loader object for licensing, logging, serial-port queries, counters and
 * encryption, behind the platform's loader interfaces. The constructor sets an optional runtime
 * and loads the loader XML; every later member delegates to that same COM object. Encryption and
 * decryption pass data to and from the COM object through named memory-mapped files.
 * SetCryptoObject loads the input, a loader operation reports the output length, and
 * GetCryptoObject copies the output back. Because those three calls share state held in the COM
 * object, each sequence runs under cryptoLockObject.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using CalAppPlatform;
using System.IO.MemoryMappedFiles;
using CALMANV5Lib;

namespace CalWinCOM
{
    /// <summary>
    /// Each key from LoadSecureKeys is stored under its Id, so EncryptData and DecryptData only
    /// need a caller-supplied id.
    /// </summary>
    public class CalLoaderCOM : ICalLoader, IDisposable, ICalLogWriter, ICalLicensing, ICalQuerySerialPorts
    {
        private CALMANV5Lib.Loader loader;
        public string LoaderXMLPath { get; private set; }
        public string UserName { get; private set; }
        public string LicenseCachePath { get; set; }
        public event EventHandler LicenseChange;
        /// <summary>
        /// Filled only by LoadSecureKeys; it stays empty until then, and EncryptData and
        /// DecryptData throw for every id.
        /// </summary>
        private Dictionary<string, SecureKey> AllSecureKeys = new Dictionary<string, SecureKey>();
        /// <summary>
        /// Serializes the set, transform and get sequence, because the COM object holds one pending
        /// crypto buffer for all callers.
        /// </summary>
        private object cryptoLockObject = new object();

        public CalLoaderCOM(string calLoaderFullPath, string userName, DateTime? loaderTime)
        {
            this.loader = new CALMANV5Lib.Loader();

            // The runtime is sent as whole seconds since 2000-01-01. For example, 2000-01-02
            // 00:00:30 gives 86430. Times before 2000 are clamped to 0, and any fraction of a
            // second is dropped by the uint cast.
            if (loaderTime.HasValue)
            {
                DateTime zeroDate = new DateTime(2000, 1, 1);
                TimeSpan ts = new TimeSpan(loaderTime.Value.Ticks - zeroDate.Ticks);
                uint tsSeconds = (uint)((ts.TotalSeconds > 0) ? ts.TotalSeconds : 0);
                this.loader.SetRuntime(tsSeconds);
            }

            this.LoaderXMLPath = calLoaderFullPath;
            this.UserName = userName;

            // The check runs before LoadV4 so a missing file raises a clear exception with its
            // full path. The loader is already created and may already have its runtime set at
            // this point.
            FileInfo fi = new FileInfo(calLoaderFullPath);
            if (!fi.Exists)
            {
                throw new DirectoryNotFoundException(fi.FullName + " does not exist.");
            }

            int iloader = this.loader.LoadV4(fi.FullName, userName);
            // LoadV4 reports success only as 1. Any other value is put into the exception message
            // together with the path and user name.
            if (iloader != 1)
            {
                throw new ArgumentException(string.Format("Loader failed, last error: {0} |Loader Location: {1} |User Name: {2}", iloader, calLoaderFullPath, userName));
            }
        }

        #region members

        public uint CounterStart
        {
            get
            {
                string ts = string.Empty;
                // The timestamp string filled in by the loader is discarded here; StartCounter
                // returns it parsed.
                return this.loader.get_StartCounter(ref ts);
            }
        }
        public uint CounterEnd
        {
            get
            {
                string ts = string.Empty;
                return this.loader.get_EndCounter(ref ts);
            }
        }
        public uint CounterReport
        {
            get
            {
                string ts = string.Empty;
                return this.loader.get_ReportCounter(ref ts);
            }
        }
        /// <summary>
        /// Matching ignores case through ToUpper. A name that matches none of the three counters
        /// does nothing and raises no error.
        /// </summary>
        public void CounterIncrement(string sCounter)
        {
            if (sCounter.ToUpper().Equals("STARTCOUNTER")) this.loader.StartCounterInc();
            if (sCounter.ToUpper().Equals("ENDCOUNTER")) this.loader.EndCounterInc();
            if (sCounter.ToUpper().Equals("REPORTCOUNTER")) this.loader.ReportCounterInc();
        }

        public void LoadSecureKeys(string xml)
        {
            XmlSerializer ser = new XmlSerializer(typeof(SecureRoot));

            TextReader rdr = new StringReader(xml);
            SecureRoot results;

            try
            {
                results = (SecureRoot)ser.Deserialize(rdr);
            }
            catch (Exception ex)
            {
                throw new Exception("SecureRoot could not load.", ex);
            }

            // Dictionary.Add throws on a duplicate Id. Keys added before the duplicate stay
            // loaded.
            foreach (SecureKey_XML item in results.SecureKey)
            {
                SecureKey key = new SecureKey(item);
                AllSecureKeys.Add(key.Id, key);
            }
        }

        /// <summary>
        /// The string is encoded as UTF-8 before encryption. DecryptObject decodes with UTF-8 too,
        /// so the two round-trip text.
        /// </summary>
        public byte[] EncryptObject(string passphrase, string signature, string key, string buffer)
        {
            Byte[] result = null;
            
            lock (cryptoLockObject)
            {
                SetCryptoObject(Encoding.UTF8.GetBytes(buffer));

                uint iErrLine;
                // A return of 0 means failure. On success the out value is the length of the
                // result, and that length sizes the array GetCryptoObject fills.
                if (this.loader.EncryptCryptoObject(passphrase, signature, key, out iErrLine) == 0)
                {
                    throw new Exception("Could not encrypt / decrypt data. Check logs for additional details.");
                }

                result = new byte[iErrLine];
                GetCryptoObject(result);

            }

            return result;
        }

        public string DecryptObject(string passphrase, string signature, string key, byte[] buffer)
        {
            Byte[] result = null;
            
            lock (cryptoLockObject)
            {
                SetCryptoObject(buffer);

                uint iErrLine;
                if (this.loader.DecryptCryptoObject(passphrase, signature, key, out iErrLine) == 0)
                {
                    throw new Exception("Could not encrypt / decrypt data. Check logs for additional details.");
                }

                result = new byte[iErrLine];
                GetCryptoObject(result);

            }

            // The decrypted bytes are decoded as UTF-8. A result produced from another encoding
            // will not decode back to the same text.
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Looks up the stored key by id and passes its passphrase, signature and key to the
        /// loader's SetCounterInc. The transformed bytes are read back in the same locked set, call
        /// and get sequence that EncryptObject uses.
        /// </summary>
        public byte[] EncryptData(string secureKeyId, byte[] buffer)
        {
            if (!AllSecureKeys.ContainsKey(secureKeyId))
            {
                throw new Exception("secureKeyId not found.");
            }

            SecureKey currentKey = AllSecureKeys[secureKeyId];

            Byte[] result = null;

            lock (cryptoLockObject)
            {
                SetCryptoObject(buffer);
                
                uint errorLine;
                // As in EncryptObject, 0 means failure and the out value gives the output length
                // in bytes.
                if (this.loader.SetCounterInc(currentKey.Passphrase, currentKey.Signature, currentKey.Key, out errorLine) == 0)
                {
                    throw new Exception("Could not encrypt / decrypt data. Check logs for additional details.");
                }

                result = new byte[errorLine];
                GetCryptoObject(result);

            }

            return result;
        }

        /// <summary>
        /// Mirror of EncryptData. It uses the loader's GetCounterInc with the same stored key
        /// fields.
        /// </summary>
        public byte[] DecryptData(string secureKeyId, byte[] buffer)
        {
            if (!AllSecureKeys.ContainsKey(secureKeyId))
            {
                throw new Exception("secureKeyId not found.");
            }

            SecureKey currentKey = AllSecureKeys[secureKeyId];

            Byte[] result = null;

            lock (cryptoLockObject)
            {
                SetCryptoObject(buffer);

                uint iErrLine;
                if (this.loader.GetCounterInc(currentKey.Passphrase, currentKey.Signature, currentKey.Key, out iErrLine) == 0)
                {
                    throw new Exception("Could not encrypt / decrypt data. Check logs for additional details.");
                }

                result = new byte[iErrLine];
                GetCryptoObject(result);

            }

            return result;
        }

        /// <summary>
        /// Copies the buffer into a new named mapping and tells the loader the name and length. The
        /// loader must read the data while the mapping is open, since disposing it at the end of
        /// the using block releases the name. An empty buffer makes CreateNew throw, because a
        /// mapping needs a positive capacity.
        /// </summary>
        private void SetCryptoObject(byte[] buffer)
        {
            // Use Memory-Mapped files: No handles to re-import, better memory management.
            string id = "2DA79C06-5131-4ADD-BC7F-CF7EC69AFBAD-" + DateTime.Now.Ticks;
            using (MemoryMappedFile mmf1 = MemoryMappedFile.CreateNew(id, buffer.Length))
            {
                using (MemoryMappedViewStream mmf1View = mmf1.CreateViewStream())
                {
                    mmf1View.Write(buffer, 0, buffer.Length);
                    if (this.loader.SetCryptoObject(id, (uint)buffer.Length) == 0)
                    {
                        throw new Exception("Could not encrypt / decrypt data. Check logs for additional details.");
                    }
                }
            }
        }

        /// <summary>
        /// Creates an empty mapping of the expected output size and asks the loader to write its
        /// result into it. The result is read into the caller's array only after the loader returns
        /// nonzero, and before the mapping is disposed.
        /// </summary>
        private void GetCryptoObject(byte[] buffer)
        {
            // Use Memory-Mapped files: No handles to re-import, better memory management.
            string id = "2DA79C06-5131-4ADD-BC7F-CF7EC69AFBAD-" + DateTime.Now.Ticks;
            using (MemoryMappedFile mmf1 = MemoryMappedFile.CreateNew(id, buffer.Length))
            {
                using (MemoryMappedViewStream mmf1View = mmf1.CreateViewStream())
                {
                    if (this.loader.GetCryptoObject(id, (uint)buffer.Length) == 0)
                    {
                        throw new Exception("Could not encrypt / decrypt data. Check logs for additional details.");
                    }
                    mmf1View.Read(buffer, 0, buffer.Length);
                }
            }
        }

        #endregion

        public uint StartCounter(out DateTime timestamp)
        {
            string ts = string.Empty;
            uint counter = this.loader.get_StartCounter(ref ts);
            // If the loader's string does not parse, TryParse sets timestamp to DateTime.MinValue
            // and the counter is still returned.
            DateTime.TryParse(ts, out timestamp);
            return counter;
        }

        public uint EndCounter(out DateTime timestamp)
        {
            string ts = string.Empty;
            uint counter = this.loader.get_EndCounter(ref ts);
            DateTime.TryParse(ts, out timestamp);
            return counter;
        }

        public uint ReportCounter(out DateTime timestamp)
        {
            string ts = string.Empty;
            uint counter = this.loader.get_ReportCounter(ref ts);
            DateTime.TryParse(ts, out timestamp);
            return counter;
        }

        public string ReadCatFileXML(string catFilePath)
        {
            return this.loader.ReadFeatures(catFilePath);
        }

        public bool LicenseAdd(string license, string serialNumber)
        {
            // Only a return of 1 counts as success; any other value gives false.
            return this.loader.LicenseAdd(license, serialNumber) == 1;
        }

        public string LicenseEnum(string serialNumber)
        {
            return this.loader.get_LicenseEnum(serialNumber);
        }

        public void LicenseErase(string serialNumber)
        {
            this.loader.LicenseErase(serialNumber);
        }

        public string LicenseInformation(string serialNumber)
        {
            return this.loader.get_LicenseInformation(serialNumber);
        }

        public string LicenseLicenses(string serialNumber)
        {
            return this.loader.get_LicenseLicenses(serialNumber);
        }

        public int LogLevel
        {
            get
            {
                return this.loader.LogLevel;
            }
            set
            {
                // Unlike the other logging calls, a result other than 1 throws here.
                int result = this.loader.SetLogLevel(value);
                if (result != 1)
                {
                    throw new Exception("Could not set log level.");
                }
            }
        }

        public void WriteLog(string device, string message)
        {
            this.loader.WriteLog(device, message);
        }

        public void WriteLogError(string device, string message)
        {
            this.loader.WriteLogError(device, message);
        }

        public void SetLogPath(string path)
        {
            this.loader.SetLogPath(path);
        }

        public string LicenseDevices
        {
            get { return this.loader.LicenseDevices; }
        }

        public string LicensedClientList
        {
            get { return this.loader.ClientLicenses; }
        }

        public string Version
        {
            get { return this.loader.Version; }
        }

        public string SerialPortsEx
        {
            get { return this.loader.SerialPortsEx; }
        }

        public int SerialPorts
        {
            get { return this.loader.SerialPorts; }
        }

        private bool disposedValue;

        /// <summary>
        /// Releases the COM loader at most once. Any exception during release is swallowed, and
        /// disposedValue is set either way, so later Dispose calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                try
                {
                    if (this.loader != null)
                    {
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(loader);
                        this.loader = null;
                    }
                }
                catch { }
            }

            this.disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
