namespace WorkstationUI_Model
{
    /// <summary>
    /// Values are implicit, so About is 0 and the default; inserting or reordering members
    /// renumbers every later one.
    /// </summary>
    public enum MonitorMenuItemType
    {
        About,
        Preferences,
        Separator,
        Exit,
        PresetInfo,
        RestoreLuminance,
        RestorePowerProfile,
        RestoreFactoryCal,
        StartCalibration,
        EnableCM,
        RebootDiscrete,
        RebootNoTable,
        NoMonitorAvailable,
        Monitor,
        MonitorPreset,
        BackupCalDB,
        RestoreCalDB,
    }
}
