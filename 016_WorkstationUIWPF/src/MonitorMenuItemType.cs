namespace WorkstationUI_WPF
{
    public enum MonitorMenuItemType
    {
        /// <summary>
        /// Later members take consecutive implicit values from zero, so inserting or reordering
        /// entries shifts their numbers.
        /// </summary>
        About = 0,
        Prefrences,
        Seperator,
        Exit,

        PresetInfo,
        ResotreLuminance,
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
        ResotreCalDB
    }
}
