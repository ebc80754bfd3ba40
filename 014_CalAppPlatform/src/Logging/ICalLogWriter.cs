namespace CalAppPlatform
{
    /// <summary>
    /// Receives the application's log lines; AppLogger hands every message to the writer set for it.
    /// </summary>
    public interface ICalLogWriter
    {
        int LogLevel { get; set; }

        void WriteLog(string device, string message);

        void WriteLogError(string device, string message);
    }
}
