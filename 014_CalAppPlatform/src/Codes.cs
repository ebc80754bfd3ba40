namespace CalAppPlatform
{
    /// <summary>
    /// Display error codes the platform checks for by name; AccessDenied is the engine's ERR_ADMIN code.
    /// </summary>
    public enum DisplayMessageCodes
    {
        AccessDenied = 70
    }

    /// <summary>
    /// Meter kinds the workstation checks a connected meter's type against.
    /// </summary>
    public enum MeterDevices
    {
        EyeOneProTi,
        EyeOne2,
        Spyder2,
        Spyder3,
        ColorEyeXL,
        ColorCAL,
        i1Pro2_Advanced
    }
}
