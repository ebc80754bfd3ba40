namespace CalAppPlatform
{
    using System;

    /// <summary>
    /// Static entry point for logging: messages go to the ICalLogWriter set with SetLogWriter, or to
    /// the debug trace while none is set.
    /// </summary>
    public static class AppLogger
    {
        private static ICalLogWriter _LogWriter;

        public static void SetLogWriter(ICalLogWriter logWriter)
        {
            _LogWriter = logWriter;
        }

        public static void LogMessage(LoggingCategory category, string message)
        {
            if (category == LoggingCategory.Error)
            {
                Write(category.ToString(), message, true);
            }
            else
            {
                Write(category.ToString(), message, false);
            }
        }

        public static void WriteDebugMessage(UI_IO_DebugDevice device, string message)
        {
            Write(device.ToString(), message, false);
        }

        public static void WriteExceptionMessage(Exception exception)
        {
            if (exception != null)
            {
                Write(UI_IO_DebugDevice.DotNetException.ToString(), exception.ToString(), true);
            }
        }

        private static void Write(string device, string message, bool isError)
        {
            ICalLogWriter writer = _LogWriter;
            if (writer == null)
            {
                System.Diagnostics.Trace.WriteLine(device + ": " + message);
            }
            else if (isError)
            {
                writer.WriteLogError(device, message);
            }
            else
            {
                writer.WriteLog(device, message);
            }
        }
    }
}
