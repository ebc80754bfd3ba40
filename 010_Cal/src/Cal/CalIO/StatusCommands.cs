/*
 * Searches for the shortest pattern delay at which a meter reading of a newly shown pattern
 * already matches a settled reading. It also supplies color definitions that turn XYZ, xyY, Lab or
 * xyL targets into RGB drive levels. OptimizePatternDelay takes averaged reference reads of white,
 * green and magenta at a long delay, then reads green and magenta at candidate delays.
 * ValidateRead scores each read against its reference, GetNextTestDealy narrows a low/high window
 * and CheckFinished decides when to stop. The context stays locked for the whole search, and the
 * source delay is set to the result, or restored on failure or cancel.
 */
using CalAppPlatform;
using System;
using System.Linq;
using System.Windows;

using System.Collections.Generic;
// MathNet
using MathNet.Numerics.LinearAlgebra;
using System.Windows.Forms;
using System.Globalization;

namespace Cal.CalIO
{
    public class OptimziePatternDelayCommand : IComboAction, IIOCommandAction
    {
        /// <summary>
        /// Floor in milliseconds applied to a new candidate delay of 2000 ms or less in
        /// GetNextTestDealy.
        /// </summary>
        static int minDelay = 500;     // ms

        public ComboActionTypes ComboActionType
        {
            get { return ComboActionTypes.PatternDelayOptimization; }
        }

        public IOCommandTypes CommandType
        {
            get { return IOCommandTypes.ComboIO; }
        }

        /// <summary>
        /// Every meter and source call here blocks the calling thread until the device signals. An
        /// invalid read throws, and the finally block still unlocks the context.
        /// </summary>
        internal void OptimizePatternDelay(CalContext context)
        {
            context.Lock();
            try {
                CalPatternSource patternSource = context.SourceResponse.Source;
                GetPercentPattern(context, 0, 0, 0);
                GetPercentPattern(context, 10, 10, 10);
                PatternSourceSpecialtyRGBCommand whitePattern = GetPercentPattern(context, 100, 100, 100);
                PatternSourceSpecialtyRGBCommand greenPattern = GetPercentPattern(context, 0, 100, 0);
                PatternSourceSpecialtyRGBCommand magentaPattern = GetPercentPattern(context, 100, 0, 100);

                // The device setup delay is a string in seconds, parsed with invariant culture.
                // Adding 4 seconds and converting to milliseconds turns "1.5" into 5500. This long
                // delay is used for the reference reads and is the starting high end of the search
                // window.
                int testDelay = (int)((System.Convert.ToDouble(patternSource.DeviceInfo.Setup.Delay, CultureInfo.InvariantCulture) + 4d) * 1000);  
                // Kept so that a cancelled search can put the delay back as it was.
                double previousDelay = context.SourceResponse.Delay;

                context.SourceResponse.Delay = (double)testDelay / 1000d;    // the default delay (Current delay + 4) 

                IOManager.Instance.OnBlockingIO_StatusChanged(String.Format(Localizer.LOC("GET_STABLE_READ"), "White"), true);
                ShowPattern(whitePattern, context);
                // White is read ten times and averaged first, because the green and magenta
                // targets divide their luminance by the white Y and take their Lab values relative
                // to white.
                WhiteReadTarget meterWhite = new WhiteReadTarget(GetReadRange(context, 10));

                IOManager.Instance.OnBlockingIO_StatusChanged(String.Format(Localizer.LOC("GET_STABLE_READ"), "Green"), true);
                ShowPattern(greenPattern, context);
                ReadTarget meterG = new ReadTarget(GetReadRange(context, 10), meterWhite);

                IOManager.Instance.OnBlockingIO_StatusChanged(String.Format(Localizer.LOC("GET_STABLE_READ"), "Magenta"), true);
                ShowPattern(magentaPattern, context);
                ReadTarget  meterM = new ReadTarget(GetReadRange(context, 10), meterWhite);
               
                // The search window: lowDelay is the last delay that failed and starts below zero,
                // so nothing is assumed to fail. highDelay is the last delay that passed
                // requiredTrysForRangeTest times in a row, and maxDelay is the delay to test next,
                // starting at 1000 ms.
                int lowDelay = -250;
                int highDelay = testDelay;
                int maxDelay = 1000;
                int minStepSize = 250;
                int requiredTrysForRangeTest = 3;

                int trysOnThisDelay = 0;
                var testList = new List<Tuple<int, bool>>();
                bool lastTestPassed = false;

                while (CheckFinished(maxDelay, testList, lastTestPassed, minStepSize, requiredTrysForRangeTest))
                {
                    // maxDelay is in milliseconds, while the source delay is in seconds.
                    context.SourceResponse.Delay = (double)maxDelay / 1000d;

                     AppLogger.LogMessage(LoggingCategory.DebugRegular, "Testing Delay " + maxDelay.ToString());
                    System.Threading.Thread.Sleep(1000);
                    IOManager.Instance.OnBlockingIO_StatusChanged(String.Format(Localizer.LOC("TESTING_DELAY"), context.SourceResponse.Delay.ToString("0.000")), true);

                    // Cancel is checked before each read. Breaking out leaves the window as it
                    // was, and the delay is restored after the loop.
                    if (context.IOCancled) { break; }
                    XYZReadResult read = GetRead(greenPattern, context);
                    System.Threading.Thread.Sleep(1000);
                    if (context.IOCancled) { break; }
                    XYZReadResult magentaRead = GetRead(magentaPattern, context);
                    
                    bool gtest = ValidateRead("Green", read, meterG, meterWhite);
                    bool mtest = ValidateRead("Magenta", magentaRead, meterM, meterWhite);

                    // A delay passes only when both colors match their references, so each round
                    // shows magenta right after green and green right after the previous magenta.
                    lastTestPassed = gtest && mtest;

                    var passFail = lastTestPassed ? String.Format(Localizer.LOC("DELAY_TEST_PASSED"), context.SourceResponse.Delay.ToString("0.000")) : String.Format(Localizer.LOC("DELAY_TEST_FAILED"), context.SourceResponse.Delay.ToString("0.000"));
                    IOManager.Instance.OnBlockingIO_StatusChanged(passFail, true);
                    // The next delay is computed from the current one before the current result is
                    // appended to testList, which CheckFinished then inspects.
                    int nextDelay = GetNextTestDealy(ref lowDelay, ref highDelay, maxDelay, ref trysOnThisDelay, lastTestPassed, requiredTrysForRangeTest, minStepSize);

                    testList.Add(new Tuple<int, bool>(maxDelay, lastTestPassed));
                    maxDelay = nextDelay;
                }

                // make sure well above minimum pattern time 
                int newMaxDelay = (int)(Math.Ceiling((double)(highDelay + 100) / 250) * 250);
                // Candidate delays sit 100 ms below a multiple of 250 or 500, so newMaxDelay adds
                // the 100 back and rounds up to 250: 400 becomes 500 and 3900 becomes 4000. A
                // highDelay still equal to the starting value means no candidate ever passed
                // enough times, so the setup delay is restored and the user is warned.
                if (!context.IOCancled) {
                    if (highDelay == testDelay) {
                        // reset back to whats in the source
                        context.SourceResponse.Delay = System.Convert.ToDouble(patternSource.DeviceInfo.Setup.Delay, CultureInfo.InvariantCulture);
                        UI_IUserInteraction.ShowUserMessage(Localizer.LOC("PATTERN_OPTIMIZATION_FAILED"), "", MessageBoxIcon.Warning);
                    }
                    else {
                        context.SourceResponse.Delay = (double)newMaxDelay / 1000d;
                    }
                } else {
                    context.SourceResponse.Delay = previousDelay;
                }
            }
            finally
            {
                // Unlocking in finally keeps the context usable after a meter error or other
                // exception.
                context.UnLock();    
            }
        }

        /// <summary>
        /// !!Warning!! do not call this, its half way to working.
        /// </summary>
        /// <param name="context"></param>
        private void SetAvgReads(CalContext context)
        {
            var a14levels = context.Options.AvailableGrayscaleLevels.FirstOrDefault(levels => levels.LevelFamily.Key == "14_Point");

            if (a14levels != null)
            {
                context.Options.SelectedGrayscaleLevels = a14levels;
                // Read the Window N Times
                Meter_IO_Agent.ReadsInfo.ResetCounts();
                CalMeter[] meters = new CalMeter[1] { context.Meter };
                GrayScaleDataSet[] dataSets = new GrayScaleDataSet[1] { context.Data.GrayScaleData };
                Meter_IO_Agent.ReadGrayScaleSeries(meters, dataSets, context.Source, context.Options, context.UserPrompt, new CalContext[] { context });
            }
        }

        /// <summary>
        /// Takes up to the requested number of XYZ reads of whatever pattern is showing. A cancel
        /// stops early and returns the reads so far, possibly none, while an invalid read throws
        /// instead of being skipped.
        /// </summary>
        private static List<XYZReadResult> GetReadRange(CalContext context, int reads)
        {
            List<XYZReadResult> reasdResults = new List<XYZReadResult>();

            for (int i = 0; i < reads; i++)
            {
                XYZReadResult read = null;
                if (context.IOCancled) { break; }

                using (System.Threading.AutoResetEvent waitHandle = new System.Threading.AutoResetEvent(false))
                {
                    var source = context.SourceResponse.Source;
                    var meter = context.Meter;

                    // DoRead signals waitHandle when it finishes, and the result is then taken
                    // from Meter.LastRead.
                    context.Meter.DoRead(waitHandle, new ReadTypeInfo(ReadTypes.XYZ, false));
                    waitHandle.WaitOne();
                    read = context.Meter.LastRead as XYZReadResult; 
                }

                if (read != null && read.ValidRead)
                {
                     reasdResults.Add(read);
                }
                else { throw new Exception("Meter read error"); }
             }

            return reasdResults;
        }
        /// <summary>
        /// Luminance read range
        /// </summary>
        /// <param name="context"></param>
        private static Tuple<double,double> GetReadRange(CalContext context)
        {
            double minLum = double.MaxValue;
            double maxLum = double.MinValue;

            for (int i = 0; i < 5; i++)
            {
                XYZReadResult read = null;
                if (context.IOCancled) { return new Tuple<double, double>(0, 0); }

                using (System.Threading.AutoResetEvent waitHandle = new System.Threading.AutoResetEvent(false))
                {
                    var source = context.SourceResponse.Source;
                    var meter = context.Meter;

                    context.Meter.DoRead(waitHandle, new ReadTypeInfo(ReadTypes.XYZ, false));
                    waitHandle.WaitOne();
                    read = context.Meter.LastRead as XYZReadResult;
                }

                if (read != null && read.ValidRead)
                {
                    minLum = Math.Min(minLum, read.Y);
                    maxLum = Math.Max(maxLum, read.Y);
                }
                else { throw new Exception("Meter read error"); }
            }

            return new Tuple<double, double>(minLum, maxLum);
        }

        /// <summary>
        /// Averages u and v over five reads to form the target. The third item is the largest
        /// distance of any single read from that average. A cancel returns all zeros.
        /// </summary>
        private static Tuple<double,double, double> GetUV_TargetAndRange(CalContext context)
        {
            double uSum = 0;
            double vSum = 0;
            var uvReads = new List<Tuple<double, double>>();
            double reads = 5d;

            for (int i = 0; i < reads; i++)
            {
                XYZReadResult read = null;
                if (context.IOCancled) { return new Tuple<double, double, double>(0, 0, 0); }

                using (System.Threading.AutoResetEvent waitHandle = new System.Threading.AutoResetEvent(false))
                {
                    var source = context.SourceResponse.Source;
                    var meter = context.Meter;

                    context.Meter.DoRead(waitHandle, new ReadTypeInfo(ReadTypes.XYZ, false));
                    waitHandle.WaitOne();
                    read = context.Meter.LastRead as XYZReadResult;
                }

                if (read != null && read.ValidRead)
                {
                    double u, v, y;
                    // Formulas.Luv hands back Y first, then u and v.
                    Formulas.Luv(read.X, read.Y, read.Z, out y, out u, out v);
                    uvReads.Add(new Tuple<double, double>(u, v));
                    uSum += u;
                    vSum += v;
                }
                else { throw new Exception("Meter read error"); }
            }

            double uTarget = uSum / reads;
            double vTarget = vSum / reads;
            double maxDistance = 0;

            foreach (var uv in uvReads) {
                var uDif = uv.Item1 - uTarget;
                var vDif = uv.Item2 - vTarget;
                var distance = Math.Sqrt(uDif * uDif + vDif * vDif);
                maxDistance = Math.Max(maxDistance, distance);
            }

            return new Tuple<double, double, double>(uTarget, vTarget, maxDistance);
        }

        /// <summary>
        /// Passes when Y lies in the inclusive range. Otherwise it still passes within 0.25 percent
        /// of the nearer bound: with range 100-110, Y 99.8 gives |1 - 0.998| * 100 = 0.2 and
        /// passes, while 99.7 gives 0.3 and fails.
        /// </summary>
        private static bool ValidateRead(XYZReadResult test, Tuple<double,double> reference)
        {
            if (reference.Item1 <= test.Y && test.Y <= reference.Item2)
            {
                var rangeString = $"Read in range. {test.Y.ToString("0.0000")} is between {reference.Item1.ToString("0.0000")} - {reference.Item2.ToString("0.0000")}";
                AppLogger.LogMessage(LoggingCategory.DebugRegular, rangeString);
                return true;
            }

             string distFromString;
            double target;

            // Y is outside the range at this point, so being below the upper bound means it is
            // below the lower one.
            if (test.Y < reference.Item2)
            {
                distFromString = "low";
                target = reference.Item1;
            }
            else {
                distFromString = "high";
                target = reference.Item2;
            }

            bool passed = (Math.Abs((1 - test.Y / target)) * 100) < 0.25;

            string readString = string.Format("Read {0}, measured val {1}, {2} reference {3}", passed ? "Valid" : "Out of Range", test.Y.ToString("0.0000"), distFromString, target.ToString("0.0000"));
            AppLogger.LogMessage(LoggingCategory.DebugRegular, readString);
            return passed;
        }

        /// <summary>
        /// Passes when the read's u,v lies within the radius Item3 of the point (Item1, Item2),
        /// with the boundary counted as a pass.
        /// </summary>
        private static bool ValidateRead(XYZReadResult test, Tuple<double, double, double> reference)
        {
            double Ur, Vr, y;
            Formulas.Luv(test.X, test.Y, test.Z, out y, out Ur, out Vr);

            var vDif = Vr - reference.Item2;
            var uDif = Ur - reference.Item1;

            var distance = Math.Sqrt(uDif * uDif + vDif * vDif);
            bool passed = distance <= reference.Item3;

            var passedString = passed ? "Read Good" : ("read failed " + distance.ToString("0.00000") + ", max distance " + reference.Item3.ToString("0.00000"));
            AppLogger.LogMessage(LoggingCategory.DebugRegular, passedString);
           return passed;
       }

        #region newer tests using Lab distance

        /// <summary>
        /// Averaged target for one test color. It holds the XYZ means, XYZ divided by the white Y,
        /// Lab relative to white, and xy for logging. Max_dE00 is the spread of its own reads and
        /// sets the pass tolerance.
        /// </summary>
        private class ReadTarget
        {
            public XnYnZn normalizedXYZ { get; protected set; }
            public Lab_CH Lab { get; protected set; }
            public double X { get; protected set; }
            public double Y { get; protected set; }
            public double Z { get; protected set; }
            public double x { get; protected set; }
            public double y { get; protected set; }
            public double Max_dE00 { get; protected set; }

            protected ReadTarget() { }
            /// <summary>
            /// whiteXYZ must already be built, because its Y and normalizedXYZ are used here. reads
            /// must not be empty: dividing the double sums by a zero Count yields NaN.
            /// </summary>
            public ReadTarget(List<XYZReadResult> reads, ReadTarget whiteXYZ)
            {
                double X_Sum = 0;
                double Y_Sum = 0;
                double Z_Sum = 0;

                foreach (var r in reads)
                {
                    X_Sum += r.X;
                    Y_Sum += r.Y;
                    Z_Sum += r.Z;
                }

                X = X_Sum / reads.Count;
                Y = Y_Sum / reads.Count;
                Z = Z_Sum / reads.Count;

                // normalize from 0 - 1
                normalizedXYZ = new XnYnZn(X / whiteXYZ.Y, Y / whiteXYZ.Y, Z / whiteXYZ.Y);
                 // Dividing by the white Y puts white at Yn 1, so a green averaging Y 70 under a
                 // white of Y 100 gets Yn 0.7.
                 Lab = Formulas.LabCH(normalizedXYZ, whiteXYZ.normalizedXYZ);
                Max_dE00 = GetMaxDe(reads, normalizedXYZ, whiteXYZ);

                double _x, _y, notUsed;
                Formulas.xyz(X, Y, Z, out _x, out _y, out notUsed);
                this.x = _x;
                this.y = _y;
            }

            /// <summary>
            /// Returns the largest dE2000 between any single read and the target after scaling each
            /// read to the target's Yn, so only color spread counts and luminance variation between
            /// reads is ignored.
            /// </summary>
            protected double GetMaxDe(List<XYZReadResult> reads, XnYnZn targertMeasure, ReadTarget whiteXYZ)
            {
                double distance = 0;
                foreach (var r in reads)
                {
                    XnYnZn measure = new XnYnZn(r.X / whiteXYZ.Y, r.Y / whiteXYZ.Y, r.Z / whiteXYZ.Y);     // normalize luma
                    
                    // For example, a read with Yn 0.69 against a target Yn of 0.70 has all three
                    // channels multiplied by about 1.0145.
                    var yMul = targertMeasure.Yn / measure.Yn;   // scale it comparison to the target luma
                    DeltaEs Des = new DeltaEs(new XnYnZn(measure.Xn * yMul, measure.Yn * yMul, measure.Zn * yMul), targertMeasure, whiteXYZ.normalizedXYZ, whiteXYZ.Y);
                     distance = Math.Max(Des.dE2000, distance);
                }

                return distance;
            }
        }

        /// <summary>
        /// The white reference divides by its own mean Y, giving Yn exactly 1, and serves as its
        /// own white for Lab and for GetMaxDe.
        /// </summary>
        private class WhiteReadTarget : ReadTarget
        {
            public WhiteReadTarget(List<XYZReadResult> reads)
            {
                double X_Sum = 0;
                double Y_Sum = 0;
                double Z_Sum = 0;

                foreach (var r in reads)
                {
                    X_Sum += r.X;
                    Y_Sum += r.Y;
                    Z_Sum += r.Z;
                }

                X = X_Sum / reads.Count;
                Y = Y_Sum / reads.Count;
                Z = Z_Sum / reads.Count;

                // normalize from 0 - 1
                normalizedXYZ = new XnYnZn(X / Y, 1, Z / Y);
               Lab = Formulas.LabCH(normalizedXYZ, normalizedXYZ);
                // normalizedXYZ is assigned before this call, because GetMaxDe reads it through
                // this.
                Max_dE00 = GetMaxDe(reads, normalizedXYZ, this);
             }
        }

        /// <summary>
        /// Normalizes the read by the white Y and rescales it to the reference Yn so brightness
        /// differences are ignored. It passes when dE2000 to the reference is under 0.2 or under
        /// 1.1 times the reference's own spread: with Max_dE00 0.5 the limit is 0.55, and with 0.1
        /// the 0.2 floor applies.
        /// </summary>
        private static bool ValidateRead(string testName, XYZReadResult test, ReadTarget reference, WhiteReadTarget whiteTarget)
        {

            XnYnZn testNorm = new XnYnZn(test.X / whiteTarget.Y, test.Y / whiteTarget.Y, test.Z / whiteTarget.Y);     // normalize luma

            // find a normalized luma compared to the target
            double YMul = reference.normalizedXYZ.Yn / testNorm.Yn;   // scale it comparison to the target luma

            DeltaEs Des = new DeltaEs(new XnYnZn(testNorm.Xn * YMul, testNorm.Yn * YMul, testNorm.Zn * YMul), reference.normalizedXYZ, whiteTarget.normalizedXYZ, whiteTarget.Y);
            var distance = Des.dE2000;

             double x, y, z;

            // The read's xy is only used in the log line.
            Formulas.xyz(test.X, test.Y, test.Z, out x, out y, out z);

           bool passed = (distance < 0.2 || distance < reference.Max_dE00 * 1.1);

            var passedString = testName + (passed ? " Read Good " + distance.ToString("0.00#") : " Read failed " + distance.ToString("0.00#") + ", max distance " + reference.Max_dE00.ToString("0.00#")) + " target: " + reference.x.ToString("0.0000") + ", " + reference.y.ToString("0.0000") + " measured: " + x.ToString("0.0000") + ", " + y.ToString("0.0000");
            AppLogger.LogMessage(LoggingCategory.DebugRegular, passedString);
            return passed;
        }

        /// <summary>
        /// Scores each read against the reference Lab with no luminance rescaling and a 0.1 floor.
        /// passed and the log text are overwritten on each read, so the result and the logged line
        /// reflect the last read in the list. An empty list returns false.
        /// </summary>
        private static bool ValidateReadRange(string testName, List<XYZReadResult> tests, ReadTarget reference, WhiteReadTarget whiteTarget)
        {
            var reads = new List<Tuple<int, double>>();
            bool passed = false;
            var readString = "";

            foreach (var test in tests)
            {
                double distance = Formulas.DeltaE2000(Formulas.LabCH(new XnYnZn(test.X / whiteTarget.Y, test.Y / whiteTarget.Y, test.Z / whiteTarget.Y), whiteTarget.normalizedXYZ), reference.Lab);


                double x, y, z;

                Formulas.xyz(test.X, test.Y, test.Z, out x, out y, out z);

                passed = (distance < 0.1 || distance < reference.Max_dE00 * 1.1);

                // Elapsed milliseconds since the first read are paired with each distance.
                TimeSpan tsElapsed = new TimeSpan(test.ReadTime.Ticks - tests[0].ReadTime.Ticks);

                reads.Add(new Tuple<int, double>((int)tsElapsed.TotalMilliseconds, distance));
                readString = testName + (passed ? " Read Good " + distance.ToString("0.00") : " Read failed " + distance.ToString("0.00") + ", max distance " + reference.Max_dE00.ToString("0.00")) + " target: " + reference.x.ToString("0.0000") + ", " + reference.y.ToString("0.0000") + " measured: " + x.ToString("0.0000") + ", " + y.ToString("0.0000");
            }

            AppLogger.LogMessage(LoggingCategory.DebugRegular, readString);
            return passed;
        }

        /// <summary>
        /// !!Warning!! no unit tests, maybe broken. needs control over sources
        /// </summary>
        /// <param name="context"></param>
        private static XYZReadResult GetRead(PatternSourceSpecialtyRGBCommand patternCommand, CalContext context)
        {
            XYZReadResult read = null;
            using (System.Threading.AutoResetEvent waitHandle = new System.Threading.AutoResetEvent(false))
            {
                CalPatternSource source = context.SourceResponse.Source;
                CalMeter meter = context.Meter;

                patternCommand.ExecuteSourceCommand(source, null, new CalData[] { context.Data }, context.Options, context.UserPrompt, waitHandle);
                waitHandle.WaitOne();
                context.Meter.DoRead(waitHandle, new ReadTypeInfo(ReadTypes.XYZ, false));
                waitHandle.WaitOne();
                read = context.Meter.LastRead as XYZReadResult;
            }
            
            if (read != null && read.ValidRead)
            {
                return read;
            }
            else { throw new Exception("Meter read error"); }
        }

        /// <summary>
        /// !!Warning!! no unit tests, maybe broken. needs control over sources
        /// </summary>
        /// <param name="context"></param>
        private static void ShowPattern(PatternSourceSpecialtyRGBCommand patternCommand, CalContext context)
        {
            using (System.Threading.AutoResetEvent waitHandle = new System.Threading.AutoResetEvent(false))
            {
                CalPatternSource source = context.SourceResponse.Source;

                patternCommand.ExecuteSourceCommand(source, null, new CalData[] { context.Data }, context.Options, context.UserPrompt, waitHandle);
                waitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Converts each channel percent to a drive level using the context's 8-bit and video-level
        /// options, and builds a command that shows the color at once.
        /// </summary>
        private static PatternSourceSpecialtyRGBCommand GetPercentPattern(CalContext theContext, int redPercent, int greenPercent, int bluePercent)
        {
            int redBit = Utility.GetBitFromPercent(redPercent, theContext.Options.Is8Bit, theContext.Options.IsVideoLevels);
            int greenBit = Utility.GetBitFromPercent(greenPercent, theContext.Options.Is8Bit, theContext.Options.IsVideoLevels);
            int blueBit = Utility.GetBitFromPercent(bluePercent, theContext.Options.Is8Bit, theContext.Options.IsVideoLevels);

            return new PatternSourceSpecialtyRGBCommand(new RGB_SourcePattern() { RedLevel = redBit, GreenLevel = greenBit, BlueLevel = blueBit, Is8Bit = theContext.Options.Is8Bit }, PatternShowTypes.DisplayNow);
         }

        /// <summary>
        /// After a fail, the tested delay becomes lowDelay and the next try lies one third of the
        /// way from high down toward low. After a pass, the same delay is repeated until it has
        /// passed requiredToLower times in a row. It then becomes highDelay, and the next try lies
        /// one third of the way from low up toward high.
        /// </summary>
        private static int GetNextTestDealy(ref int lowDelay, ref int highDelay, int testDelay, ref int trysOnThisDelay, bool testResult, int requiredToLower, double stepSize)
        {
            int newTestDelay;

            if (!testResult)
            {
                lowDelay = testDelay;
                // The integer sum is divided by the double stepSize * 3, which rounds to whole
                // steps: high 5000 and a failed 1000 give round(11000 / 750) = 15 steps, which is
                // 3750.
                newTestDelay = (int)(Math.Round(((highDelay) * 2 + lowDelay) / (stepSize * 3)) * stepSize);
                trysOnThisDelay = 0;       // the high delay passed to get here
            }
            else
            {
                trysOnThisDelay++;
                if (trysOnThisDelay == requiredToLower)
                {
                    trysOnThisDelay = 0;
                    highDelay = testDelay;

                    // Narrowing only happens while the window is wider than one step. Otherwise
                    // highDelay is returned unchanged, so the same delay keeps being tested and
                    // CheckFinished can stop.
                    if (highDelay - lowDelay > stepSize)
                    {
                     
                        // For example, high 1000 and low -250 give round(500 / 750) = 1 step,
                        // which is 250.
                        newTestDelay = (int)(Math.Round(((highDelay + (lowDelay * 2)) / (stepSize * 3))) * stepSize);
                    }
                    else
                        newTestDelay = highDelay;
                }
                else
                    newTestDelay = testDelay;
            }

            // Only a changed delay is snapped. At or below 2000 ms it is raised to at least
            // minDelay, rounded up to a multiple of 250 and lowered by 100, so 250 becomes 400.
            // Above 2000 ms it is rounded up to a multiple of 500 and lowered by 100, so 3750
            // becomes 3900.
            if (newTestDelay != testDelay)
            {
                if (newTestDelay <= 2000)
                {
                    // enfore M12 min pattern delay is to 500
                    newTestDelay = Math.Max(minDelay, newTestDelay);
                    // round up to nearest 
                    newTestDelay = (int)(Math.Ceiling((double) newTestDelay / 250) * 250) - 100;
                }
                else {
                    // newTestDelay makes evently divisable by 500 delays otherwise
                    newTestDelay = (int)(Math.Ceiling((double)newTestDelay / 500) * 500) - 100 ;
                }
            }

            return newTestDelay;
        }


        /// <summary>
        /// Returns true to keep looping, and stops after 20 recorded tests. After a pass, it stops
        /// once more than requiredForSuccess tests are recorded and the last requiredForSuccess of
        /// them were at the delay about to be tested. After a fail, it stops when that delay was
        /// tested before. The first call, with an empty list and no pass, continues.
        /// </summary>
        private static bool CheckFinished(int testDelay, List<Tuple<int, bool>> testList, bool lastTestPassed, int minStepSize, int requiredForSuccess)
        {
            const int maxLoops = 20;

            bool keepTesting;

            if (maxLoops <= testList.Count())
            {
                keepTesting = false;
            }
            else
            {
                if (lastTestPassed)
                {
                    // check the back of the list for the last N entries
                    if (testList.Count > requiredForSuccess)
                    {
                        keepTesting = false;
                        for (int i = testList.Count - 1; i >= testList.Count - requiredForSuccess; i--)
                        {
                            if (testDelay != testList[(int)i].Item1)
                            {
                                keepTesting = true;
                                break;
                            }
                        }
                    }
                    else
                        keepTesting = true;
                }
                else
                {
                    // not pass, stop once this delay has already been tested
                    if (testList.Any(p => p.Item1 == testDelay))
                        keepTesting = false;
                    else
                        keepTesting = true;
                }
            }

            return keepTesting;
        }
        #endregion
    }

    /// <summary>
    /// A named color stored as relative XYZ that converts to RGB drive levels for a gamut. The
    /// steps are XYZ to linear RGB, scaling down if a channel exceeds 1, encoding with a 2.2 power,
    /// PQ or a supplied gamma, and mapping percents to levels.
    /// </summary>
    public class ColorDefinition_XnYnZn : IColorDefinition
    {
        public double Yn { get { return XYZ.Yn; } }
        public string Name { get; private set; }
        public XnYnZn XYZ { get; protected set; }

        public virtual bool IsGray => false;

        /// <summary>
        /// Subclasses using this constructor must set XYZ themselves.
        /// </summary>
        protected ColorDefinition_XnYnZn(string name) {
            Name = name;
        }
        public ColorDefinition_XnYnZn(double Xn, double Yn, double Zn, string name)
        {
            Name = name;
            XYZ = new XnYnZn(Xn, Yn, Zn);
        }

        /// <summary>
        /// Clamps to 0-1, so -0.02 becomes 0 and 1.03 becomes 1.
        /// </summary>
        private double leagalizeVal(double value)
        {
            if (value < 0) { return 0; }
            if (value > 1) { return 1; }
            return value;
        }

       public virtual void GetRGB_Vals(CalGamut gamutCoordinates, bool is8Bit, bool IsVideo, bool roundPercents, bool isHDR, out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {
            LinearRGB rgb = Formulas.XYZtoRGB_(XYZ, gamutCoordinates);
            double redVal = rgb.LinearRed;
            double greenVal = rgb.LinearGreen;
            double blueVal = rgb.LinearBlue ;

            // floating pt errors
            {
                 // If the brightest channel exceeds 1, all three are divided by it, keeping their
                 // ratios: (1.2, 0.6, 0.3) becomes (1, 0.5, 0.25). Negative channels are left for
                 // the clamping below.
                 double maxVal = Math.Max(redVal, Math.Max(greenVal, blueVal));
                double minVal = Math.Min(redVal, Math.Min(greenVal, blueVal));

                // if all HDR, then maintain
                if (maxVal > 1)
                {
                    redVal /= maxVal;
                    greenVal /= maxVal;
                    blueVal /= maxVal;
                }
            }
            double redPercent, greenPercent, bluePercent;

            // HDR treats a linear 1 as 100 nits and encodes it with the ST 2084 PQ curve.
            // Negatives are zeroed first, and percent rounding is turned off for the level
            // conversion.
            if (isHDR)
            {
                redVal = (redVal < 0) ? 0 : redVal;
                greenVal = (greenVal < 0) ? 0 : greenVal;
                blueVal = (blueVal < 0) ? 0 : blueVal;
                redPercent = Gamma_ST2084.NitsToPQPerc(redVal * 100) * 100;
                greenPercent = Gamma_ST2084.NitsToPQPerc(greenVal * 100) * 100;
                bluePercent = Gamma_ST2084.NitsToPQPerc(blueVal * 100) * 100;
                roundPercents = false;   // don't hv bit off/on control
            }
            else
            {
                // SDR clamps to 0-1 and applies a 1/2.2 power, so linear 0.18 gives about 45.9
                // percent.
                redPercent = Math.Pow(leagalizeVal(redVal), 1 / 2.2) * 100;
                greenPercent = Math.Pow(leagalizeVal(greenVal), 1 / 2.2) * 100;
                bluePercent = Math.Pow(leagalizeVal(blueVal), 1 / 2.2) * 100;
            }
            // Percents become levels using the 8-bit, video-range and rounding flags.
            redLevel = (ushort)(Utility.GetBitFromPercent(redPercent, is8Bit, IsVideo, roundPercents));
            greenLevel = (ushort)(Utility.GetBitFromPercent(greenPercent, is8Bit, IsVideo, roundPercents));
            blueLevel = (ushort)(Utility.GetBitFromPercent(bluePercent, is8Bit, IsVideo, roundPercents));
        }

   
        /// <summary>
        /// The same conversion as the other overload, but encoded through the supplied gamma's
        /// OETF, which also receives minY and maxY.
        /// </summary>
        public virtual void GetRGB_Vals(CalGamut gamutCoordinates, IGammaFormula gamma, double minY, double maxY, bool is8Bit, bool IsVideo, bool roundPercents, out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {
            LinearRGB rgb = Formulas.XYZtoRGB_(XYZ, gamutCoordinates);

            double redVal = rgb.LinearRed;
            double greenVal = rgb.LinearGreen;
            double blueVal = rgb.LinearBlue;

            // floating pt errors
            {
                double maxVal = Math.Max(redVal, Math.Max(greenVal, blueVal));

                // if all HDR, then maintain
                if (maxVal > 1)
                {
                    redVal /= maxVal;
                    greenVal /= maxVal;
                    blueVal /= maxVal;
                }
            }

            double redPercent, greenPercent, bluePercent;
            // With an HDR gamma, a fixed-luminance EOTF first maps value * 100 (1 meaning 100
            // nits) to a signal percent, while any other HDR gamma gets values clamped to 0-1.
            // Both then pass through the OETF, and percent rounding is turned off.
            if (gamma.IsHDR)
            {
                var fixedGamma = gamma as IFixedLuminanceEOTF;
                if (fixedGamma != null)
                {
                    // OCM 2.5 : CL_COLOUR_CONTROL_REQUEST_TARGET_TV_LUMINANCE supports HDR signals that require fixed EOTF
                    // Send the patches as XYZ raw data and let Calibration Engine do the EOTF linearization
                    redVal = fixedGamma.NitsToSignalPerc(redVal * 100);
                    greenVal = fixedGamma.NitsToSignalPerc(greenVal * 100);
                    blueVal = fixedGamma.NitsToSignalPerc(blueVal * 100);
                } else
                {
                    // Condition not to hit LuminanceEOTF overflow
                    redVal = leagalizeVal(redVal);
                    greenVal = leagalizeVal(greenVal);
                    blueVal = leagalizeVal(blueVal);
                }

                redPercent = gamma.OETF(redVal, minY, maxY) * 100;
                greenPercent = gamma.OETF(greenVal, minY, maxY) * 100;
                bluePercent = gamma.OETF(blueVal, minY, maxY) * 100;

                roundPercents = false; // uses all bits, not bit removal
            }
            else
            {
                // SDR values are clamped to 0-1 before the OETF.
                redPercent = gamma.OETF(leagalizeVal(redVal), minY, maxY) * 100;
                greenPercent = gamma.OETF(leagalizeVal(greenVal), minY, maxY) * 100;
                bluePercent = gamma.OETF(leagalizeVal(blueVal), minY, maxY) * 100;
            }
            redLevel = (ushort)(Utility.GetBitFromPercent(redPercent, is8Bit, IsVideo, roundPercents));
            greenLevel = (ushort)(Utility.GetBitFromPercent(greenPercent, is8Bit, IsVideo, roundPercents));
            blueLevel = (ushort)(Utility.GetBitFromPercent(bluePercent, is8Bit, IsVideo, roundPercents));
        }
   }

    /// <summary>
    /// Built from chromaticity x, y and relative luminance Yn, with Formulas.XZ supplying Xn and
    /// Zn. This Yn hides the base Yn but holds the same value, since XYZ is built from it.
    /// </summary>
    public class ColorDefinition_xyYn : ColorDefinition_XnYnZn
    {
        public double x { get; private set; }
        public double y { get; private set; }
        public double Yn { get; private set; }
        public ColorDefinition_xyYn(double x, double y, double Yn, string name)
            : base(name)
        {
            double Xn, Zn;
            Formulas.XZ(x, y, Yn, out Xn, out Zn);
            this.x = x;
            this.y = y;
            this.Yn = Yn;

            this.XYZ = new XnYnZn(Xn, Yn, Zn);
        }

        /// <summary>
        /// Same as the other constructor, with the name first.
        /// </summary>
        public ColorDefinition_xyYn(string name, double x, double y, double Yn) : base(name) {
            double Xn, Zn;
            Formulas.XZ(x, y, Yn, out Xn, out Zn);
            this.x = x;
            this.y = y;
            this.Yn = Yn;

            this.XYZ = new XnYnZn(Xn, Yn, Zn);
        }
    }

    /// <summary>
    /// A Lab color converted to XYZ against a white point, D50 unless one is given. With a null
    /// white point, XYZ stays unset until GetRGB_Vals converts it against the gamut's white.
    /// </summary>
    public class ColorDefinition_Lab : ColorDefinition_XnYnZn
    {
        private double L;
        private double a;
        private double b;
        private WhitePoints _WhitePoint;

        public ColorDefinition_Lab(string name, double L, double a, double b) : this(name, L, a, b, WhitePoints.D50) {}

        public ColorDefinition_Lab(string name, double L, double a, double b, WhitePoints whitePoint) : base(name)
        {
            this.L = L;
            this.a = a;
            this.b = b;
            _WhitePoint = whitePoint;

            if (_WhitePoint != null)
            {
                this.XYZ = Formulas.Lab_To_XnYnZn(new Lab_CH(L, a, b), whitePoint);
            }
        }
        public override void GetRGB_Vals(CalGamut gamutCoordinates, bool is8Bit, bool IsVideo, bool roundPercents, bool isHDR, out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {
            // Recomputed on each call, so the white of the gamut passed in is always used.
            if (_WhitePoint == null)
            {
                this.XYZ = Formulas.Lab_To_XnYnZn(new Lab_CH(L, a, b), gamutCoordinates.White);
            }

            base.GetRGB_Vals(gamutCoordinates, is8Bit, IsVideo, roundPercents, isHDR, out redLevel, out greenLevel, out blueLevel);
        }

        public override void GetRGB_Vals(CalGamut gamutCoordinates, IGammaFormula gamma, double minY, double maxY, bool is8Bit, bool IsVideo, bool roundPercents, out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {
            if (_WhitePoint == null)
            {
                this.XYZ = Formulas.Lab_To_XnYnZn(new Lab_CH(L, a, b), gamutCoordinates.White);
            }

            base.GetRGB_Vals(gamutCoordinates, gamma, minY, maxY, is8Bit, IsVideo, roundPercents, out redLevel, out greenLevel, out blueLevel);
        }
    }

    /// <summary>
    /// L* is turned into linear Yn by GammaL_Star.ToLinearLight; x, y and that Yn then give Xn and
    /// Zn.
    /// </summary>
    public class ColorDefinition_xyL : ColorDefinition_XnYnZn
    {
        public ColorDefinition_xyL(string name, double x, double y, double L) : base(name)
        {
            var Yn = GammaL_Star.ToLinearLight(L);
            double Xn, Zn;
            Formulas.XZ(x, y, Yn, out Xn, out Zn);
            this.XYZ = new XnYnZn(Xn, Yn, Zn);
         }
    }
}
