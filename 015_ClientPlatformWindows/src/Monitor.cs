using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ClientPlatform.Windows
{
    /// <summary>
    /// A Windows display: its identity (from the EDID when there is one), its stored presets, its
    /// colour management and its DDC/CI controls.
    /// </summary>
    public class Monitor : IMonitor
    {
        private readonly IMonitorDBStore dbStore;
        private readonly int monitorID;

        public Monitor(string osName, EDID_Data edid, bool isBuiltIn, string factTargetName, IClientDBProvider dbProvider)
        {
            OsName = osName;
            IsBuiltIn = isBuiltIn;
            FactTargetName = factTargetName;
            Name = (edid != null && !string.IsNullOrEmpty(edid.Model)) ? edid.Model : osName;
            Manufacturer = edid != null ? edid.Manufacturer : string.Empty;
            SerailNumber = edid != null ? edid.SerialNumber : string.Empty;
            UniqueIdentifier = edid != null ? string.Format("{0}{1:X4}_{2}", edid.Manufacturer, edid.ProductCode, edid.SerialNumber) : osName;
            dbStore = dbProvider.GetMonitorDBStore(this, out monitorID);
        }

        /// <summary>GDI device name, e.g. \\.\DISPLAY1.</summary>
        public string OsName { get; private set; }

        public string Name { get; private set; }
        public string SerailNumber { get; private set; }
        public string UniqueIdentifier { get; private set; }
        public string Manufacturer { get; private set; }
        public string FactTargetName { get; private set; }
        public bool IsPersistent { get { return true; } }
        public bool IsBuiltIn { get; private set; }
        public int MonitorID { get { return monitorID; } }
        public IMonitorProfileDBStore[] Profiles { get { return dbStore.Profiles.ToArray(); } }
        public IMonitorProfileDBStore CurrentProfile
        {
            get { return dbStore.CurrentProfile; }
            set
            {
                // A changed preset is applied to the panel, as the restore paths do (Select does not set CurrentProfile).
                if (value.ProfileID != dbStore.CurrentProfile.ProfileID)
                {
                    dbStore.SetActiveProfile(value.ProfileID);
                    dbStore.CurrentProfile.Select(true, 0);
                }
            }
        }
        public IMonitorDBStore DBStore { get { return dbStore; } }
        public IMonitorCMS CMS { get; set; }
        public IMonitorDDC MonitorDDC { get; set; }
        public string UniqueName { get { return string.IsNullOrEmpty(SerailNumber) ? Name + " (" + OsName + ")" : Name + " " + SerailNumber; } }
        public System.Drawing.Rectangle MonitorBounds { get; set; }
        public uint BacklightMinutes { get { return dbStore.BacklightMinutes; } }
    }

    /// <summary>
    /// DDC/CI controls of a physical monitor through the Windows monitor configuration API.
    /// </summary>
    public class WinMonitorDDC : IMonitorDDC
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PHYSICAL_MONITOR
        {
            public IntPtr hPhysicalMonitor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPhysicalMonitorDescription;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X, Y;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        [DllImport("dxva2.dll")]
        private static extern bool GetNumberOfPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, out uint count);

        [DllImport("dxva2.dll")]
        private static extern bool GetPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, uint count, [Out] PHYSICAL_MONITOR[] monitors);

        [DllImport("dxva2.dll")]
        private static extern bool GetVCPFeatureAndVCPFeatureReply(IntPtr hMonitor, byte code, IntPtr type, out uint current, out uint maximum);

        [DllImport("dxva2.dll")]
        private static extern bool SetVCPFeature(IntPtr hMonitor, byte code, uint value);

        private readonly IntPtr handle;

        /// <summary>
        /// Opens the first physical monitor under the given screen point; DDC_Supported tells
        /// whether one answered.
        /// </summary>
        public WinMonitorDDC(int x, int y)
        {
            try
            {
                IntPtr hMonitor = MonitorFromPoint(new POINT { X = x, Y = y }, 2);
                uint count;
                if (GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out count) && count > 0)
                {
                    var monitors = new PHYSICAL_MONITOR[count];
                    if (GetPhysicalMonitorsFromHMONITOR(hMonitor, count, monitors))
                        handle = monitors[0].hPhysicalMonitor;
                }
            }
            catch (Exception ex)
            {
                CalAppPlatform.AppLogger.WriteExceptionMessage(ex);
            }
            uint cur, max;
            DDC_Supported = handle != IntPtr.Zero && GetVCPFeatureAndVCPFeatureReply(handle, (byte)DefinedCaps.Brightness, IntPtr.Zero, out cur, out max);
        }

        public bool DDC_Supported { get; private set; }

        public int BacklightKey { get { return (int)DefinedCaps.Brightness; } }

        /// <summary>
        /// The API reports only the current and maximum value; the minimum is 0, the step 1 and
        /// the default the current value.
        /// </summary>
        public bool GetLLCapVals(byte cap, ref ushort minVal, ref ushort maxVal, ref ushort current, ref ushort inc, ref ushort defaultVal)
        {
            uint cur, max;
            if (!DDC_Supported || !GetVCPFeatureAndVCPFeatureReply(handle, cap, IntPtr.Zero, out cur, out max))
                return false;
            minVal = 0;
            maxVal = (ushort)max;
            current = (ushort)cur;
            inc = 1;
            defaultVal = (ushort)cur;
            return true;
        }

        public bool SetCapVal(byte cap, ushort value)
        {
            return DDC_Supported && SetVCPFeature(handle, cap, value);
        }
    }
}
