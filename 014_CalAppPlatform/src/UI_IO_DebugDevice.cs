namespace CalAppPlatform
{
    /// <summary>
    /// Values run 0 to 7 in order; reordering changes stored numbers.
    /// </summary>
    public enum UI_IO_DebugDevice { AutoCal, UI, IO_Source, Startup, DotNetException, VerboseLogging, ClientStack, Licensing }

}
