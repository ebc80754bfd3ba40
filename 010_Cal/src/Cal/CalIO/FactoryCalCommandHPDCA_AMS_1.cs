/*
 * Runs a factory calibration pass as a small state machine: each call to SetMeasuredState handles
 * the reads finished since the last call and moves currentStep from 0 up to 6. Step 0 resolves the
 * white, red, green and blue patch indexes, publishes meter-change and acquisition-complete events
 * and asks for a max read. Step 1 accepts that read, steps 2 to 4 capture the four patches at
 * lumRange 0, 1/3 and 2/3, and step 5 sorts the ramp data and finishes. ValidateData judges only
 * ramp monotonicity.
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
    public class FactoryCalCommandHPDCA_AMS_1 : FactoryCalCommandHPDCA
    {
        #region Constructor(s)
        public FactoryCalCommandHPDCA_AMS_1() : base()
        {

        }

        public FactoryCalCommandHPDCA_AMS_1(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets) : base(legacyInfo, profilePath, factoryTargets)
        {
            bIsAMS = false;
            bIsAMSDataCommand = true;
            currentStep = 0;
            UpdateAMSReadSteps();
            InitAMSLevels();
            // Worked count: with 5 active luminance bits this gives 12 + (5 - 1) * 4 + 1 = 29.
            // Steps 1 to 4 each subtract 4 and step 5 sets it straight to 0.
            ReadsRemaing = 12 + (CubeData.LuminanceRamps.CountActiveBits() - 1) * 4 + 1;
            StatusMessage = "{r} Reads remaining";
        }
        #endregion
        #region Protected and Private Methods
        /// <summary>
        /// M is the highest active ramp level and N the lowest. White has all three channels at M,
        /// and red, green and blue each put one channel at M and the others at N. For levels {0,
        /// 128, 255}, RIndex packs (255, 0, 0). The flag is tested again inside the lock so a
        /// thread that waited on the lock sees the current value.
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
        /// Does nothing while needsReset is set or before initialization. Each case reads the
        /// patches measured under the lumRange set by the case before it, then sets the next one.
        /// After step 5, currentStep is 6, which no case matches, so later calls are ignored.
        /// </summary>
        public override void SetMeasuredState(CalDisplay display)
        {
            if (!needsReset && _IsInitialized)
            {
                switch (currentStep)
                {
                    case 0:
                        // InitLevels has to run here because steps 1 to 4 read WIndex, RIndex,
                        // GIndex and BIndex.
                        InitLevels();
                        EventAggregator.Instance.Publish(new ChangeMeterInContextEvent(MeterType.AmsReaderCal));
                        EventAggregator.Instance.Publish(new DataAcquisitionCompleteEvent());
                        currentStep = 1;
                        SetMaxRead();
                        break;
                    case 1:
                        VerifyMaxRead(CubeData.GetSingleMeasure(WIndex).XYZ_xy);
                        currentStep = 2;
                        lumRange = 0;
                        ReadsRemaing -= 4;
                        SetMatrixRead();
                        break;
                    case 2:
                        minReadings = new XYZ_xy[] {
                    CubeData.GetSingleMeasure(WIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(RIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(GIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                        // BacklightLevels is indexed at 0, 1 and 2 across steps 2 to 4 with no
                        // count check, so it needs at least three entries.
                        minGamut = ValidateWRGB(minReadings, BacklightLevels[0]);
                        currentStep = 3;
                        lumRange = 1.0 / 3;
                        ReadsRemaing -= 4;
                        break;
                    case 3:
                        oneThirdReadings = new XYZ_xy[] {
                    CubeData.GetSingleMeasure(WIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(RIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(GIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                        firstThridGamut = ValidateWRGB(oneThirdReadings, BacklightLevels[1]);
                        currentStep = 4;
                        lumRange = 2.0 / 3;
                        ReadsRemaing -= 4;
                        break;
                    case 4:
                        twoThirdReadings = new XYZ_xy[] {
                    CubeData.GetSingleMeasure(WIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(RIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(GIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                        secondThirdGamut = ValidateWRGB(twoThirdReadings, BacklightLevels[2]);
                        currentStep = 5;
                        lumRange = 1;
                        ReadsRemaing -= 4;
                        UpdateReadSteps();
                        break;
                    case 5:
                        // Only the sorted ramp readings go into AllReadings here, and the WRGB
                        // sets from steps 2 to 4 stay in their own fields. isMonotonicRamps comes
                        // back through the out parameter and is what ValidateData checks.
                        RampReadings = GetSortedCubeDataAMS1(CubeData, out isMonotonicRamps);
                        currentStep = 6;
                        List<XYZ_xy> readings = new List<XYZ_xy>();
                        readings.AddRange(RampReadings);

                        AllReadings = readings.ToArray();
                        FillAMSArrayData1();

                        // An empty position list, a zero count and AllComplete together show that
                        // no further reads are needed.
                        _CurrentReadPositions = new int[] { };
                        ReadsRemaing = 0;
                        AllComplete = true;
                        break;
                }
            }
        }
        /// <summary>
        /// The gamut flags set in steps 2 to 4 are not consulted: a monotonic ramp passes, and
        /// anything else logs a failure and returns false.
        /// </summary>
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
        /// <summary>
        /// Accepts any max reading, so MinPeakMet is always true after step 1.
        /// </summary>
        protected override void VerifyMaxRead(XYZ_xy maxRead)
        {
            MinPeakMet = true;
        }
        #endregion
    }

}
