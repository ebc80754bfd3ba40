namespace CalAppPlatform
{
    /// <summary>
    /// Values run 0 to 7 in order; reordering changes stored numbers. Later members are appended.
    /// </summary>
    public enum UI_IO_DebugDevice { AutoCal, UI, IO_Source, Startup, DotNetException, VerboseLogging, ClientStack, Licensing,
        Calibration, DBGuxDialogBox, Unknown, Native_Platform, CAL_LOG_FILE, UIIO, Console, Pattern, Sensors, DDC, None,
        NonDebugDevice, Serial_CellularModem }

}
