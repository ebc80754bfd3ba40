/*
 * Process-wide startup stopwatches that any code can start and stop, plus a routine that writes
 * their readings to the debug log. The static constructor registers seven of the timers under log
 * labels in AllTimers. LogStartUpTime prints each registered timer and then TotalStartUp. The xml
 * and supported* timers are not registered, so they never appear in that log. Nothing here starts
 * or stops any timer, so each one reads zero unless its callers run it.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Cal.CalIO
{
    public class PerformanceCounters
    {
        public static readonly Stopwatch xmlTimer = new Stopwatch();
        public static readonly Stopwatch supportedMetersTimer = new Stopwatch();
        public static readonly Stopwatch supportedSerialMetersTimer = new Stopwatch();
        public static readonly Stopwatch supportedSourcesTimer = new Stopwatch();
        public static readonly Stopwatch supportedDisplaysTimer = new Stopwatch();
        public static readonly Stopwatch supportedColorGamutsTimer = new Stopwatch();
        public static readonly Stopwatch supportedLevelOptionsTimer = new Stopwatch();
        public static readonly Stopwatch supportedDVDsTimer = new Stopwatch();
        public static readonly Stopwatch TotalStartUp = new Stopwatch();
        public static readonly Stopwatch CalLoaderTotalTimer = new Stopwatch();
        public static readonly Stopwatch ConfigManagerCreate = new Stopwatch();
        public static readonly Stopwatch AppContextCreate = new Stopwatch();
        public static readonly Stopwatch MeterConnect = new Stopwatch();
        public static readonly Stopwatch SourceConnect = new Stopwatch();
        public static readonly Stopwatch DisplayConnect = new Stopwatch();
        public static readonly Stopwatch WindowNew = new Stopwatch();

        /// <summary>
        /// Keys are the labels printed in the log, including their trailing spaces. Adding a label
        /// a second time throws, because Add rejects duplicate keys.
        /// </summary>
        public static readonly Dictionary<string, Stopwatch> AllTimers = new Dictionary<string, Stopwatch>();

        static PerformanceCounters()
        {
            AllTimers.Add("CalLoader Total Time", CalLoaderTotalTimer);
            AllTimers.Add("CalLoader ConfigManager Create  ", ConfigManagerCreate);
            AllTimers.Add("Create AppContext windowVM  ", AppContextCreate);
            AllTimers.Add("Meter Connect", MeterConnect);
            AllTimers.Add("Source Connect", SourceConnect);
            AllTimers.Add("Display Connect", DisplayConnect);
            AllTimers.Add("Main Window Create", WindowNew);
        }

        public static void LogStartUpTime()
        {
            AppLogger.LogMessage(LoggingCategory.Debug, "Startup times");
            foreach (KeyValuePair<string, Stopwatch> kp in AllTimers)
            {
                if (kp.Value != null)
                {
                    AppLogger.LogMessage(LoggingCategory.Debug, kp.Key + " " + GetTimeFormat(kp.Value));
                }
            }

            // TotalStartUp is not in AllTimers, so it is printed separately, after all registered
            // timers.
            AppLogger.LogMessage(LoggingCategory.Debug, "Total wall to wall " + GetTimeFormat(TotalStartUp));
        }

        private static string GetTimeFormat(Stopwatch timer)
        {
            // Elapsed time is shown in seconds with at most two decimals: 1234 ms becomes 1.234
            // and prints as "1.23", and 2000 ms prints as "2".
            return (timer.ElapsedMilliseconds/1000f).ToString("0.##");
        }
    }
}
