/*
 * Names the kinds of entries a monitor menu can hold, with values counted up from zero in
 * declaration order.
 */
namespace WorkstationUI_Model
{
    public enum MonitorMenuItemType
    {
        About,
        Preferences,
        Separator,
        Exit,
        PresetInfo,
        Restore_Luminance,
        Restore_Power_Profile,
        Restore_Factory_Cal,
        CalibrateWizard,
        EnableCM,
        Restart_For_Discrete_GPU_On,
        Restart_For_Discrete_GPU_Off,
        NoInternalMonitor,
        GeneralMonitor,
        /// <summary>
        /// Implicitly 14; InternalPresetInfo shares this value, so the two compare equal and cannot
        /// both be case labels in one switch.
        /// </summary>
        PresetMenuItem,
        BackupDB,
        RestoreDB,
        InternalModel,
        External,
        // A preset of the built-in monitor is a preset menu item.
        InternalPresetInfo = PresetMenuItem,
    }
}
