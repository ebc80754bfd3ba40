using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// A monitor known to the client: its identity, its presets and its controls.
    /// </summary>
    public interface IMonitor
    {
        string Name { get; }
        string SerailNumber { get; }
        string UniqueIdentifier { get; }
        string Manufacturer { get; }
        /// <summary>Model family name the factory targets are chosen by ("Venus", "Vortex", ...).</summary>
        string FactTargetName { get; }
        /// <summary>False for a monitor that is never written to the database.</summary>
        bool IsPersistent { get; }
        bool IsBuiltIn { get; }
        int MonitorID { get; }
        IMonitorProfileDBStore[] Profiles { get; }
        /// <summary>Setting a preset makes it the selected one of the monitor.</summary>
        IMonitorProfileDBStore CurrentProfile { get; set; }
        IMonitorCMS CMS { get; }
        IMonitorDDC MonitorDDC { get; }
        /// <summary>Name shown in menus, telling apart monitors of the same model.</summary>
        string UniqueName { get; }
        /// <summary>Desktop area of the monitor, in pixels.</summary>
        System.Drawing.Rectangle MonitorBounds { get; }
        /// <summary>Minutes the backlight has been on, as counted in the database.</summary>
        uint BacklightMinutes { get; }
    }

    /// <summary>
    /// The monitor's DDC/CI controls.
    /// </summary>
    public interface IMonitorDDC
    {
        bool DDC_Supported { get; }
        /// <summary>Control code that drives the backlight.</summary>
        int BacklightKey { get; }
        /// <summary>Reads the minimum, maximum, current, increment and default of a control.</summary>
        bool GetLLCapVals(byte cap, ref ushort minVal, ref ushort maxVal, ref ushort current, ref ushort inc, ref ushort defaultVal);
        bool SetCapVal(byte cap, ushort value);
    }

    /// <summary>
    /// The stored presets of one monitor.
    /// </summary>
    public interface IMonitorDBStore
    {
        int MonitorID { get; }
        System.Collections.ObjectModel.ReadOnlyCollection<IMonitorProfileDBStore> Profiles { get; }
        IMonitorProfileDBStore CurrentProfile { get; }
        void SetActiveProfile(int profileID);
        bool CreateProfile(string profileName, bool readOnly, out IMonitorProfileDBStore createdProfile);
        bool DeleteCurrentProfile();
        uint BacklightMinutes { get; }
        List<ProfileDDC_Defaults> DDC_Defaults { get; }
        void IncrementBacklight(uint minutes);
        void SetDefaultDDC(List<ProfileDDC_Defaults> defaultVals);
    }

    /// <summary>
    /// One stored preset of a monitor.
    /// </summary>
    public interface IMonitorProfileDBStore
    {
        int ProfileID { get; }
        string Name { get; }
        bool IsCalibrated { get; }
        bool IsReadonly { get; }
        RAMP LUT_Ramp { get; }
        MatrixCMS Matrix { get; }
        ICalibrationTargetSet CurrentProfileTargets { get; }
        void SaveRamp();
        void SaveMatrix();
        void Rename(string name);
        /// <summary>Applies the preset's ramp and matrix to the monitor, and its DDC values when restoreDDC is set.</summary>
        void Select(bool restoreDDC, int delayMs);
        /// <summary>The monitor the preset belongs to.</summary>
        IMonitor Parent { get; }
        /// <summary>State of the preset's tray menu entry.</summary>
        WUIM.Models.ProfileMenuItemState profileState { get; set; }
        /// <summary>The DDC value the preset stored for a control code; false when it holds none.</summary>
        bool GetSavedDDC(int control, out int value);
    }

    /// <summary>
    /// Gives the stored presets of a monitor, creating them on first sight.
    /// </summary>
    public interface IClientDBProvider
    {
        IMonitorDBStore GetMonitorDBStore(IMonitor monitor, out int monitorID);
    }
}
