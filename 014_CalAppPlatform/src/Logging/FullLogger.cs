namespace CalAppPlatform
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Levels a message is written at; a message is kept when its level is at most the logger's LogLevel.
    /// </summary>
    public enum LoggingLevels
    {
        None = 0,
        MinimalMessages = 1,
        INFO = MinimalMessages
    }

    /// <summary>
    /// Log writer for the platform and the native engine: appends timestamped lines to Cal.log in
    /// the logging folder given to the constructor.
    /// </summary>
    public class FullLogger : ICalLogWriter
    {
        private readonly object writeLock = new object();
        private readonly string logFile;

        public FullLogger(string loggingPath)
        {
            Directory.CreateDirectory(loggingPath);
            this.logFile = Path.Combine(loggingPath, "Cal.log");
        }

        public int LogLevel { get; set; }

        public void WriteLog(string device, string message)
        {
            WriteDLLMessage(device, message, LoggingLevels.MinimalMessages);
        }

        public void WriteLogError(string device, string message)
        {
            WriteLine(device, "ERROR " + message);
        }

        public void WriteDLLMessage(string device, string message, LoggingLevels level)
        {
            if ((int)level <= LogLevel)
            {
                WriteLine(device, message);
            }
        }

        /// <summary>
        /// Callback form handed to the native engine.
        /// </summary>
        public bool WriteDLLMessageDelegate(StringBuilder message, LoggingLevels level)
        {
            WriteDLLMessage("Native", message.ToString(), level);
            return true;
        }

        private void WriteLine(string device, string message)
        {
            lock (writeLock)
            {
                File.AppendAllText(logFile, string.Format("{0:u} - {1}: {2}{3}", DateTime.Now, device, message, Environment.NewLine));
            }
        }
    }
}
