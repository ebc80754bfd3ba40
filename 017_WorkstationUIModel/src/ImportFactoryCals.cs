using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalAppPlatform;
using ClientPlatform;
using LansaVex;
using WorkstationUI;
using XmlDB;

namespace WorkstationUI_Model
{
    /// <summary>
    /// Turns the factory calibration the firmware holds into presets for the built-in monitor.
    /// </summary>
    public static class ImportFactoryCals
    {
        /// <summary>
        /// When there is no Factory.ccfx beside the database yet, reads the firmware's factory
        /// record, derives the presets from it, saves them as Factory.ccfx and puts them into the
        /// built-in monitor's presets (same order). Nothing happens without a record or a built-in
        /// monitor.
        /// </summary>
        public static void VerifyFactoryCalibration(string dbConnString, ClientBootstrapper bootstrapper)
        {
            string factPath = Path.Combine(new FileInfo(dbConnString).Directory.FullName, "Factory.ccfx");
            if (File.Exists(factPath))
                return;
            OEM_Table table = DCD_BIOS_IO.GetOEM_Table();
            IMonitor monitor = bootstrapper.MonitorObserver.AvailableMonitors.FirstOrDefault(mon => mon.IsBuiltIn);
            if (table == null || monitor == null)
                return;

            XML_FactoryDataStore store = Import(monitor, table.DCD_Data);
            CalXML_Writer.WriteXMLString(factPath, store);

            IMonitorProfileDBStore[] profiles = monitor.Profiles;
            for (int i = 0; i < store.CalibrationData.Count && i < profiles.Length; i++)
            {
                var profile = profiles[i] as XML_MonitorProfileDBStore;
                if (profile != null)
                    profile.SetFromCal(store.CalibrationData[i]);
            }
        }

        /// <summary>
        /// The monitor's default presets with backlight, ramp, matrix and ICC profile taken from
        /// the factory record.
        /// </summary>
        public static XML_FactoryDataStore Import(IMonitor monitor, FactoryCalData data)
        {
            List<XML_CalibrationSet> presets = XML_MonitorDBStore.CreateDefaultPresets(300, 100, monitor);
            double peak;
            DCD_To_Preset.SetPresetColorimetery(monitor, data, presets, out peak);
            foreach (var preset in presets)
                preset.IsCalibrated = true;
            return new XML_FactoryDataStore { MaxCalibratedNits = peak, CalibrationData = presets };
        }
    }
}
