/*
 * Captures AMS sensor data in two calls to SetMeasuredState, with a pause for the laptop lid
 * between them. In step 0 it either skips ahead when amsBypassed is set, or it publishes
 * ready-for-internal-calibration and acquisition-complete events, resolves the patch indexes and
 * builds the read positions. It then blocks on manualResetEvent until Handle sees the lid open. In
 * step 1 it either finishes with no data but a passing monotonic flag, or collects XYZ_IR_Rad
 * readings for every active level through GetSortedCubeDataAMS2 and fills the AMS arrays.
 * ValidateWRGB and VerifyMaxRead always pass, so the monotonic flag alone decides ValidateData.
 */
using CalAppPlatform;
using CalBinding;
using hpdca.ux;
using hpdca.ux.Common;
using hpdca.ux.Events;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    public class FactoryCalCommandHPDCA_AMS_2 : FactoryCalCommandHPDCA, IHandleEvent<LaptopLidStateChanged>
    {
        /// <summary>
        /// Set when the AMS step is skipped: the command then finishes at once with passing results.
        /// </summary>
        public bool amsBypassed { get; set; }

        #region Constructor(s)
        public FactoryCalCommandHPDCA_AMS_2() : base()
        {

        }

        /// <summary>
        /// The remaining-read count starts at a fixed 24 here rather than being derived from the
        /// active bit count. AGAIN and ATIME are stored as given.
        /// </summary>
        public FactoryCalCommandHPDCA_AMS_2(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets, byte aGAIN, short aTIME) : base(legacyInfo, profilePath, factoryTargets)
        {
            bIsAMS = true;
            bIsAMSDataCommand = true;
            AGAIN = aGAIN;
            ATIME = aTIME;
            AMSMatrixVersion = 30;
            currentStep = 0;
            UpdateAMSReadSteps();
            InitAMSLevels();
            ReadsRemaing = 24;
            StatusMessage = "{r} Reads remaining";
        }
        #endregion
        #region Protected and Private Methods

        /// <summary>
        /// Same index setup as the other commands. White sits at the highest active level on all
        /// channels, and each primary sits at the highest level on one channel and the lowest on
        /// the other two.
        /// </summary>
        protected override void InitLevels()
        {
            if (needInitLevels)
            {
                lock (this)
                {
                    if (needInitLevels)
                    {
                        originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
                        ushort M = originalChromaRamp.Max();
                        ushort N = originalChromaRamp.Min();

                        WIndex = CubeCollection.PackTo32Bit(M, M, M);
                        RIndex = CubeCollection.PackTo32Bit(M, N, N);
                        GIndex = CubeCollection.PackTo32Bit(N, M, N);
                        BIndex = CubeCollection.PackTo32Bit(N, N, M);
                    }
                }

            }
        }
        /// <summary>
        /// Read positions come straight from GetCalAMSPoints, with read-based blocking messages.
        /// </summary>
        protected override void SetAMSSensorCalibrationRead()
        {
            List<int> GetList = new List<int>();
            List<int> GetCalList = GetCalAMSPoints().ToList();
            _CurrentReadPositions = GetCalAMSPoints();
            BlockingType = BlockingStatusTypes.ReadBasedMessage;
        }
        public override void SetMeasuredState(CalDisplay display)
        {
            if (!needsReset && _IsInitialized)
            {
                switch (currentStep)
                {
                    case 0:
                        if (amsBypassed)
                        {
                            currentStep = 1;
                        }
                        else
                        {
                            EventAggregator.Instance.Publish(new ReadyForInternalCalibrationRequestEvent(true));
                            EventAggregator.Instance.Publish(new DataAcquisitionCompleteEvent());
                            InitLevels();
                            currentStep = 1;
                            UpdateReadSteps();
                            // The calling thread waits here until manualResetEvent is signalled,
                            // which Handle does when the lid reports Open. The step-1 work
                            // therefore cannot start before that signal.
                            manualResetEvent.WaitOne();
                        }
                        break;
                    case 1:
                        // The bypass path collects nothing but sets isMonotonicRamps, so
                        // ValidateData reports success.
                        if (amsBypassed)
                        {
                            currentStep = 2;
                            AllComplete = true;
                            ReadsRemaing = 0;
                            isMonotonicRamps = true;
                        }
                        else
                        {
                            // Builds both AllReadingsAMS and dictReadings_AMS2 from the cube data
                            // gathered under the read positions set in step 0.
                            RampReadingsAMS = GetSortedCubeDataAMS2(CubeData, out isMonotonicRamps);
                            List<XYZ_IR_Rad> readings = new List<XYZ_IR_Rad>();
                            readings.AddRange(RampReadingsAMS);

                            AllReadingsAMS = readings.ToArray();
                            AllComplete = true;
                            FillAMSArrayData2();

                            _CurrentReadPositions = new int[] { };
                            ReadsRemaing = 0;


                            AllComplete = true;
                            currentStep = 2;
                        }
                        break;
                }
            }
        }
        protected override bool ValidateData()
        {
            if (!isMonotonicRamps)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, "***Failure*** profile data does not appear to be monotonic.");
            }

            if (isMonotonicRamps)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, "Measurements Completed Successfully.");
                return true;
            }

            return false;
        }

        #endregion
        #region Eventing
        /// <summary>
        /// Only an Open state releases the wait in step 0. Other states are ignored and do not
        /// reset the event.
        /// </summary>
        public void Handle(LaptopLidStateChanged message)
        {
            if (message.NewState == LaptopLidState.Open)
            {
                manualResetEvent.Set();
            }
        }
        #endregion
        #region internal and AMS instruments handling events
        internal override void UpdateReadParams(CalContext currentContext, ReadTypeInfo readInfo, CalPatternSource source, CalMeter meter, IOptions options)
        {
            base.UpdateReadParams(currentContext, readInfo, source, meter, options);
        }
        #endregion
        #region Private and Protected Methods

        /// <summary>
        /// Builds one white read and three single-channel reads per active level, with each primary
        /// at that level over the lowest level N. Level N itself is skipped unless UseMeasuredBlack
        /// or AdjustBlackToTarget is set. Distinct drops repeats: for levels {0, 128, 255} without
        /// black adjustment this yields 8 positions. With black adjustment, level 0 adds (0,0,0)
        /// four times, which is kept once, giving 9.
        /// </summary>
        protected override void UpdateReadSteps()
        {
            originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            ushort M = originalChromaRamp.Max();
            ushort N = originalChromaRamp.Min();

            var adjustBlack = OptionInfo.UseMeasuredBlack || OptionInfo.AdjustBlackToTarget;

            List<int> allReads = new List<int>();
            foreach (var level in originalChromaRamp)
            {
                if (adjustBlack || level != N)
                {
                    allReads.Add(CubeCollection.PackTo32Bit(level, level, level));
                    allReads.Add(CubeCollection.PackTo32Bit(level, N, N));
                    allReads.Add(CubeCollection.PackTo32Bit(N, level, N));
                    allReads.Add(CubeCollection.PackTo32Bit(N, N, level));
                }
            }

            _CurrentReadPositions = allReads.Distinct().ToArray();
            BlockingType = BlockingStatusTypes.ReadBasedMessage;
        }

        /// <summary>
        /// Accepts any set of readings at any backlight level.
        /// </summary>
        protected override bool ValidateWRGB(XYZ_xy[] wrgb, double backlightLevel)
        {
            return true;
        }

        protected override void VerifyMaxRead(XYZ_xy maxRead)
        {
            MinPeakMet = true;
        }

        /// <summary>
        /// The AMS levels are the full active ramp, not a fixed list.
        /// </summary>
        protected override void UpdateAMSReadSteps()
        {
            originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            amsLevels = originalChromaRamp;
        }

        /// <summary>
        /// Takes min from the first and max from the last active index, so it relies on the levels
        /// coming back in ascending order. The result starts with the all-minimum reading and then
        /// adds white, red, green and blue for each higher level. So n levels give 1 + 4 * (n - 1)
        /// entries; for example, 5 levels give 17.
        /// </summary>
        protected XYZ_IR_Rad[] GetSortedCubeDataAMS2(CubeDataSet mycubeData, out bool isMonotonic)
        {
            // Nothing below sets this to false, so the out value is always true.
            isMonotonic = true;

            List<XYZ_IR_Rad> allReadings = new List<XYZ_IR_Rad>();

            ushort[] levels = mycubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            ushort min = levels[0];
            ushort max = levels.Last();

            var A0WIndex = CubeCollection.PackTo32Bit(min, min, min);
            var A0XIndex = CubeCollection.PackTo32Bit(max, max, max); ;
            var A0RIndex = CubeCollection.PackTo32Bit(max, min, min); ;
            var A0GIndex = CubeCollection.PackTo32Bit(min, max, min); ;
            var A0BIndex = CubeCollection.PackTo32Bit(min, min, max); ;

            XYZ_IR_Rad A0_WHITE = mycubeData.GetSingleMeasure(A0WIndex).XYZ_IR_Rad;
            XYZ_IR_Rad A0_THERMAL = mycubeData.GetSingleMeasure(A0XIndex).XYZ_IR_Rad;
            XYZ_IR_Rad A0_RED = mycubeData.GetSingleMeasure(A0RIndex).XYZ_IR_Rad;
            XYZ_IR_Rad A0_GREEN = mycubeData.GetSingleMeasure(A0GIndex).XYZ_IR_Rad;
            XYZ_IR_Rad A0_BLUE = mycubeData.GetSingleMeasure(A0BIndex).XYZ_IR_Rad;

            allReadings.Add(A0_WHITE);

            for (int i = 1; i < levels.Length; i++)
            {
                var current_level = (ushort)levels[i];
                int _AIndex = CubeCollection.PackTo32Bit(current_level, current_level, current_level);
                XYZ_IR_Rad _A = mycubeData.GetSingleMeasure(_AIndex).XYZ_IR_Rad;
                int _BIndex = CubeCollection.PackTo32Bit(current_level, min, min);
                XYZ_IR_Rad _B = mycubeData.GetSingleMeasure(_BIndex).XYZ_IR_Rad;
                int _CIndex = CubeCollection.PackTo32Bit(min, current_level, min);
                XYZ_IR_Rad _C = mycubeData.GetSingleMeasure(_CIndex).XYZ_IR_Rad;
                int _DIndex = CubeCollection.PackTo32Bit(min, min, current_level);
                XYZ_IR_Rad _D = mycubeData.GetSingleMeasure(_DIndex).XYZ_IR_Rad;

                allReadings.Add(_A);
                allReadings.Add(_B);
                allReadings.Add(_C);
                allReadings.Add(_D);

                dictReadings_AMS2.Add(_AIndex, _A);
                dictReadings_AMS2.Add(_BIndex, _B);
                dictReadings_AMS2.Add(_CIndex, _C);
                dictReadings_AMS2.Add(_DIndex, _D);
            }
            // Resetting here makes the next step-0 wait block until the lid reports Open again.
            manualResetEvent.Reset();
            // maxGamut is set without any check on the readings.
            maxGamut = true;
            if (isMonotonic)
            {
                isMonotonicRamps = true;
            }

            return allReadings.ToArray();
        }
        #endregion
    }

}
