using System.Threading;
using ClientPlatform;

namespace XmlDB
{
    /// <summary>
    /// One stored preset of a monitor, applied to the monitor's CMS and DDC controls.
    /// </summary>
    public class XML_MonitorProfileDBStore : IMonitorProfileDBStore
    {
        private readonly IMonitor monitor;
        private readonly XML_CalibrationSet profile;
        private readonly XML_ClientDBProvier provider;

        public XML_MonitorProfileDBStore(IMonitor monitor, XML_CalibrationSet profile, XML_ClientDBProvier provider)
        {
            this.monitor = monitor;
            this.profile = profile;
            this.provider = provider;
        }

        public int ProfileID { get { return profile.ProfileID; } }
        public string Name { get { return profile.Name; } }
        public bool IsCalibrated { get { return profile.IsCalibrated; } }
        /// <summary>The database has no read-only presets.</summary>
        public bool IsReadonly { get { return false; } }
        public RAMP LUT_Ramp { get { return profile.PostRamp; } }
        public MatrixCMS Matrix { get { return profile.Matrix; } }
        public ICalibrationTargetSet CurrentProfileTargets { get { return profile; } }
        public IMonitor Parent { get { return monitor; } }
        public WUIM.Models.ProfileMenuItemState profileState { get; set; }

        public bool GetSavedDDC(int control, out int value)
        {
            return profile.DDC_Controls.TryGetValue(control, out value);
        }

        /// <summary>Stores the monitor's current user ramp in this preset and saves.</summary>
        public void SaveRamp()
        {
            profile.PostRamp = monitor.CMS.UserGammaRamp;
            provider.Save();
        }

        /// <summary>Stores the monitor's current user matrix in this preset and saves.</summary>
        public void SaveMatrix()
        {
            profile.Matrix = monitor.CMS.UserMatrix;
            provider.Save();
        }

        public void Rename(string name)
        {
            profile.Name = name;
            provider.Save();
        }

        public void Select(bool restoreDDC, int delayMs)
        {
            if (restoreDDC && monitor.MonitorDDC != null && monitor.MonitorDDC.DDC_Supported)
            {
                foreach (var control in profile.DDC_Controls)
                    monitor.MonitorDDC.SetCapVal((byte)control.Key, (ushort)control.Value);
            }
            if (delayMs > 0)
                Thread.Sleep(delayMs);
            monitor.CMS.SetUserGammaRamp(profile.PostRamp, false);
            monitor.CMS.SetUserMatrix(profile.Matrix, false);
        }

        /// <summary>Takes a factory calibration into this preset (keeping its ID) and saves.</summary>
        public void SetFromCal(XML_CalibrationSet calibration)
        {
            int id = profile.ProfileID;
            profile.CopyFrom(calibration);
            profile.ProfileID = id;
            provider.Save();
        }

        /// <summary>A detached copy of the preset, for putting it back with RestoreCalibration.</summary>
        public XML_CalibrationSet CopyCurrentCalibration()
        {
            var copy = new XML_CalibrationSet();
            copy.CopyFrom(profile);
            copy.White = new WhiteTarget(profile.White);
            copy.Matrix = profile.Matrix;
            copy.PostRamp = profile.PostRamp;
            return copy;
        }

        public void RestoreCalibration(XML_CalibrationSet previous)
        {
            profile.CopyFrom(previous);
            provider.Save();
        }
    }
}
