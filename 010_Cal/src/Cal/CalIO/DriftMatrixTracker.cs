using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalAppPlatform;
using MathNet.Numerics.LinearAlgebra;

namespace Cal.CalIO
{
    /// <summary>
    /// Tracks display drift during a long calibration run: at the start, on a timer and at the end
    /// it holds the command's read loop, reads white, red, green and blue, and keeps each set.
    /// CookData maps every measurement back to the display state of the first set, using the
    /// primaries matrix interpolated at the measurement's read time.
    /// </summary>
    public class DriftMatrixTracker
    {
        private const double TimerIntervalMs = 5 * 60 * 1000;

        private readonly ManualResetEvent pauseHandle;
        private readonly ManualResetEvent isPausedHandle;
        private readonly System.Timers.Timer timer;

        private CalContext context;
        private ReadTypeInfo readInfo;
        private CalPatternSource source;
        private CalMeter meter;
        private IOptions options;

        public DriftMatrixTracker(ManualResetEvent pauseHandle, ManualResetEvent isPausedHandle, GamutDataSet gamutData)
        {
            this.pauseHandle = pauseHandle;
            this.isPausedHandle = isPausedHandle;
            timer = new System.Timers.Timer(TimerIntervalMs) { AutoReset = true };
            timer.Elapsed += (s, e) => ReadWhilePaused();
        }

        public List<FourColorReadSet> MatrixSets { get; } = new List<FourColorReadSet>();

        internal void UpdateReadParams(CalContext currentContext, ReadTypeInfo readInfo, CalPatternSource source, CalMeter meter, IOptions options)
        {
            this.context = currentContext;
            this.readInfo = readInfo;
            this.source = source;
            this.meter = meter;
            this.options = options;
        }

        public void StartTimers()
        {
            timer.Start();
        }

        public void StopTimers()
        {
            timer.Stop();
        }

        /// <summary>
        /// Holds the read loop until it is waiting, reads a set, and lets it go on.
        /// </summary>
        private void ReadWhilePaused()
        {
            pauseHandle.Reset();
            try
            {
                isPausedHandle.WaitOne();
                ReadMatrixSet();
            }
            finally
            {
                pauseHandle.Set();
            }
        }

        /// <summary>
        /// Reads 100% white, red, green and blue and adds them as one set.
        /// </summary>
        public void ReadMatrixSet()
        {
            if (source == null || meter == null)
                return;
            var set = new FourColorReadSet
            {
                White = ReadColor(true, true, true),
                Red = ReadColor(true, false, false),
                Green = ReadColor(false, true, false),
                Blue = ReadColor(false, false, true)
            };
            if (set.White != null && set.Red != null && set.Green != null && set.Blue != null)
            {
                lock (MatrixSets)
                    MatrixSets.Add(set);
            }
        }

        private XML_DataSet_XYZData ReadColor(bool red, bool green, bool blue)
        {
            int level = Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);
            int black = Utility.GetBitFromPercent(0, options.Is8Bit, options.IsVideoLevels);
            var pattern = new RGB_SourcePattern
            {
                RedLevel = red ? level : black,
                GreenLevel = green ? level : black,
                BlueLevel = blue ? level : black,
                Is8Bit = options.Is8Bit,
                IsVideoLevel = options.IsVideoLevels
            };
            using (var shown = new AutoResetEvent(false))
            {
                source.ShowPattern(pattern, null, options, context.UserPrompt, PatternShowTypes.DisplayNow, shown, "");
                shown.WaitOne();
            }
            using (var readDone = new AutoResetEvent(false))
            {
                meter.DoRead(readDone, readInfo);
                readDone.WaitOne();
            }
            var read = meter.LastRead as XYZReadResult;
            if (read == null || !read.ValidRead)
                return null;
            return new XML_DataSet_XYZData { X = read.X, Y = read.Y, Z = read.Z, ReadTime = read.ReadTime };
        }

        /// <summary>
        /// Returns the points corrected to the first set's display state. With fewer than two
        /// sets there is no drift to correct and the points are returned as they are. Points
        /// without a read time are left as they are unless keepImplicitWhites is false, in which
        /// case they are dropped.
        /// </summary>
        public List<XML_DataSet_XYZData> CookData(IEnumerable<XML_DataSet_XYZData> points, bool keepImplicitWhites)
        {
            return CookData(MatrixSets, points, keepImplicitWhites);
        }

        internal static List<XML_DataSet_XYZData> CookData(List<FourColorReadSet> matrixSets, IEnumerable<XML_DataSet_XYZData> points, bool keepImplicitWhites)
        {
            List<FourColorReadSet> sets;
            lock (matrixSets)
                sets = matrixSets.OrderBy(s => s.ReadTime).ToList();
            var result = new List<XML_DataSet_XYZData>();
            if (sets.Count < 2)
            {
                result.AddRange(points);
                return result;
            }
            var reference = PrimariesMatrix(sets[0]);
            foreach (var point in points)
            {
                if (point.ReadTime == default(DateTime))
                {
                    if (keepImplicitWhites)
                        result.Add(point);
                    continue;
                }
                var atTime = MatrixAt(sets, point.ReadTime);
                var corrected = reference * atTime.Inverse() * Vector<double>.Build.DenseOfArray(new[] { point.X, point.Y, point.Z });
                result.Add(new XML_DataSet_XYZData
                {
                    Index = point.Index,
                    IsColorspaceIndex = point.IsColorspaceIndex,
                    ReadTime = point.ReadTime,
                    X = corrected[0],
                    Y = corrected[1],
                    Z = corrected[2]
                });
            }
            return result;
        }

        /// <summary>
        /// The primaries matrix interpolated linearly between the two sets around the time;
        /// before the first or after the last set, that set's matrix.
        /// </summary>
        private static Matrix<double> MatrixAt(List<FourColorReadSet> sets, DateTime time)
        {
            if (time <= sets[0].ReadTime)
                return PrimariesMatrix(sets[0]);
            for (int i = 1; i < sets.Count; i++)
            {
                if (time <= sets[i].ReadTime)
                {
                    double span = (sets[i].ReadTime - sets[i - 1].ReadTime).TotalMilliseconds;
                    double t = span <= 0 ? 1 : (time - sets[i - 1].ReadTime).TotalMilliseconds / span;
                    return PrimariesMatrix(sets[i - 1]) * (1 - t) + PrimariesMatrix(sets[i]) * t;
                }
            }
            return PrimariesMatrix(sets[sets.Count - 1]);
        }

        /// <summary>
        /// Columns are the red, green and blue XYZ, each scaled so that the three add up to the
        /// white read with them.
        /// </summary>
        private static Matrix<double> PrimariesMatrix(FourColorReadSet set)
        {
            var rgb = Matrix<double>.Build.DenseOfArray(new double[,]
            {
                { set.Red.X, set.Green.X, set.Blue.X },
                { set.Red.Y, set.Green.Y, set.Blue.Y },
                { set.Red.Z, set.Green.Z, set.Blue.Z }
            });
            var scale = rgb.Solve(Vector<double>.Build.DenseOfArray(new[] { set.White.X, set.White.Y, set.White.Z }));
            return rgb * Matrix<double>.Build.DenseOfDiagonalVector(scale);
        }
    }

    /// <summary>
    /// Corrects single reads against the drift matrix sets, as DriftMatrixTracker.CookData does
    /// for a list; a read without a read time is kept as it is.
    /// </summary>
    public class FourColorDriftCorrection
    {
        private readonly List<FourColorReadSet> matrixSets;

        public FourColorDriftCorrection(List<FourColorReadSet> matrixSets)
        {
            this.matrixSets = matrixSets;
        }

        public XML_DataSet_XYZData CorrectRead(XML_DataSet_XYZData read)
        {
            return DriftMatrixTracker.CookData(matrixSets, new[] { read }, true)[0];
        }
    }
}
