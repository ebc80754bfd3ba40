namespace ClientPlatform
{
    /// <summary>
    /// Commands a calibration client sends to the workstation's pattern generator and monitors.
    /// </summary>
    public enum Commands
    {
        SOURCE_PATTERN_SINGLE,
        SOURCE_SET_PATTERN_GEN_SETTING,
        GetActiveMonitorID,
        SetActiveMonitorID,
        GetMonitorList,
        GetDisplayCaps,
        GetCaps,
        GetControlValues,
        SetControlValues,
        GetCurrentRamp,
        UpdateLUT,
        GetColorMatrix,
        SetMatrixValues,
        SetICC,
        UpdateDevice
    }

    /// <summary>
    /// Outcome a command is completed with.
    /// </summary>
    public enum ResponseCommands
    {
        ACK,
        NACK
    }

    /// <summary>
    /// Keys of <see cref="PatGenCommandBase.PatternData"/>.
    /// </summary>
    public enum PatternDataType
    {
        PATTERN_INFO,
        SETTINGS_TYPE,
        SETTINGS_INFO,
        ActiveMonitorID,
        IsMatrixCMS,
        ICC,
        Ramp,
        MatrixCMS,
        Command,
        Value
    }

    /// <summary>
    /// Which pattern generator setting a SOURCE_SET_PATTERN_GEN_SETTING command carries.
    /// </summary>
    public enum PatternGenSettingsTypes
    {
        SETTINGS_COLORSPACE
    }

    /// <summary>
    /// The pattern generator's current options as a client reads them.
    /// </summary>
    public class GeneratorOptionsSet
    {
    }
}
