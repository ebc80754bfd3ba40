/*
 * Waits for a display to warm up. It reads the white pattern once, then repeats a cycle: show 30%
 * gray, wait 30 seconds, read white again and record Y. The cycle stops when the spread of the
 * last five readings falls below MaxDev, when MaxMinutes have passed, or when the context is
 * cancelled. The start and end times, the elapsed time and the final flags stay readable
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class WarmUpMeasurements : MeterCommand
    {
        public const int DefaultMinutes = 60;
        public const double DefaultMaxDev = 0.0075;

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public TimeSpan WarmUpTime { get; private set; }

        public bool IsWarmedUp { get; private set; }

        public bool IsTimedOut { get; private set; }

        public double WarmUpMaxDev { get; private set; }

        public int MaxMinutes { get; private set; }
        public double MaxDev { get; private set; }

        /// <summary>
        /// Seconds of wait between successive reads; each cycle also adds pattern and read time.
        /// </summary>
        const int secondsPerRead = 30;
        /// <summary>
        /// The stability test looks at this many of the most recent readings.
        /// </summary>
        static readonly int readsPer10Minutes = 5;

        /// <summary>
        /// Holds every Y value read, including the first white read; it is never cleared, so a
        /// second DoIO call continues from the earlier readings.
        /// </summary>
        List<double> Y_reads = new List<double>();

        public WarmUpMeasurements(int maxMinutes = DefaultMinutes, double maxDev = DefaultMaxDev) : base(RunType.GrayScale, MeterCommandTypes.ReadWarmup)
        {
            // maxMinutes is clamped to 10..180, so 5 becomes 10 and 240 becomes 180; maxDev is
            // kept as given.
            if (maxMinutes < 10)
                maxMinutes = 10;
            else if (maxMinutes > 180)
                maxMinutes = 180;

            MaxMinutes = maxMinutes;
            MaxDev = maxDev;
        }

        public void DoIO(CalMeter[] meters, GrayScaleDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            if (theContexts.Length != 1)
                throw new Exception("Only 1 context at a time for display warm up.");

            StartTime = DateTime.Now;
            IsWarmedUp = false;
            IsTimedOut = false;

            // First throws if no available level family has the key White_Only.
            options.SelectedGrayscaleLevels = options.AvailableGrayscaleLevels.First(level => level.LevelFamily.Key == "White_Only");
            // PatternCursor now points at 100%, so every read below measures white, not the 30%
            // pattern.
            GrayScaleDataSet.GoTo100Percent(data);

            var readType = new ReadTypeInfo(ReadTypes.XYZ, true);
            Meter_IO_Agent.ReadOneControlPattern(theContexts, data[0].PatternCursor, meters, data, source, readType, options, userPrompt, false, true, false);
            Y_reads.Add(data[0].CurrentSingleMeasure.Y);

            #region Show 30% pattern so the display is somewhat busy
            var bits = Utility.GetBitFromPercent(30, options.Is8Bit, options.IsVideoLevels);
            var pattern = new RGB_SourcePattern()
            {
                RedLevel = bits,
                GreenLevel = bits,
                BlueLevel = bits,
                CommandWindowSize = 100,
                Is8Bit = options.Is8Bit,
                IsVideoLevel = options.IsVideoLevels
            };

            using (AutoResetEvent handle = new AutoResetEvent(false))
            {
                // Source delay is raised by 2 for the loop and restored to the saved value after
                // it.
                var delay = source.Delay;
                source.Delay += 2;
                while (!IsWarmedUp && !IsTimedOut && !theContexts[0].IOCancled)
                {
                    source.ShowPattern(pattern, null, options, userPrompt, PatternShowTypes.DisplayNow, handle);
                    // Blocks until the source signals that the pattern has been shown.
                    handle.WaitOne();

                    #region Sleep for 30 seconds
                    WaitSeconds(theContexts[0], secondsPerRead);
                    #endregion

                    Meter_IO_Agent.ReadOneControlPattern(theContexts, data[0].PatternCursor, meters, data, source, readType, options, userPrompt, false, true, false);
                    Y_reads.Add(data[0].CurrentSingleMeasure.Y);

                    IsWarmedUp = TestWarmedUp();
                    var elapsed = DateTime.Now - StartTime;
                    // Timeout is judged against the start of DoIO, so the first white read counts
                    // toward MaxMinutes.
                    IsTimedOut = elapsed.TotalMinutes > MaxMinutes;
                }
                source.Delay = delay;
            }
            #endregion

            EndTime = DateTime.Now;
            WarmUpTime = EndTime - StartTime;
        }

        /// <summary>
        /// Needs more than five readings, so at least five loop passes run before a pass can
        /// succeed. The deviation is the larger relative distance of the max or the min from the
        /// mean of the last five; for example, readings 99, 100, 100, 100 and 101 average 100 and
        /// give 0.01, which is not below the default 0.0075.
        /// </summary>
        private bool TestWarmedUp()
        {
            if (Y_reads.Count > readsPer10Minutes)
            {
                var points = Y_reads.GetRange(Y_reads.Count - readsPer10Minutes, readsPer10Minutes);
                var min = double.MaxValue;
                var max = double.MinValue;
                var accumulate = 0.0;
                foreach (var p in points)
                {
                    accumulate += p;
                    min = Math.Min(p, min);
                    max = Math.Max(p, max);
                }
                var average = accumulate / readsPer10Minutes;
                WarmUpMaxDev = Math.Max((max / average) - 1, 1 - (min / average));
                return WarmUpMaxDev < MaxDev;
            }
            return false;
        }

        //NOTE: Waiting here instead of sleeping to make the wait less painful to the user...
        private static void WaitSeconds(CalContext IO_Context, int seconds)
        {
            int cursor = 0;
            while (cursor < seconds * 10)
            {
                Thread.Sleep(100);

                if (IO_Context.IOCancled)
                    break;

                cursor++;
            }
        }
    }
}
