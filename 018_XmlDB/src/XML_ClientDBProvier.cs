using System.IO;
using CalAppPlatform;
using ClientPlatform;

namespace XmlDB
{
    /// <summary>
    /// The client calibration database held in one XML file; a missing file starts empty.
    /// </summary>
    public class XML_ClientDBProvier : IClientDBProvider
    {
        private readonly string dbPath;

        public XML_ClientDBProvier(string dbPath)
        {
            this.dbPath = dbPath;
            SyncLock = new object();
            if (File.Exists(dbPath))
                CalibrationDB = CalXML_Writer.GetSerializedData<XML_DataStore>(dbPath);
            else
                CalibrationDB = new XML_DataStore();
        }

        public object SyncLock { get; private set; }

        public XML_DataStore CalibrationDB { get; private set; }

        public void Save()
        {
            lock (SyncLock)
            {
                CalXML_Writer.WriteXMLString(dbPath, CalibrationDB);
            }
        }

        /// <summary>
        /// Replaces the whole database by a restored copy and saves it.
        /// </summary>
        public void RestoreDB(XML_DataStore restoreData)
        {
            lock (SyncLock)
            {
                CalibrationDB = restoreData;
            }
            Save();
        }

        public IMonitorDBStore GetMonitorDBStore(IMonitor monitor, out int monitorID)
        {
            return new XML_MonitorDBStore(this, monitor, out monitorID);
        }
    }
}
