namespace CalAppPlatform
{
    /// <summary>
    /// The area a logged message belongs to; its name is written as the device column of the log.
    /// </summary>
    public enum LoggingCategory
    {
        None,
        App,
        Cal,
        Calibration = Cal,
        AutoCalibration,
        CalPerfTime,
        Benchmark,
        IO,
        DisplayIO,
        Error,
        Info,
        Information = Info,
        Debug,
        DEBUG = Debug,
        DebugRegular,
        General_Debug,
        SpecialtyDebugOption
    }
}
