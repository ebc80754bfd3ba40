/*
 * Runs a non-AMS factory pass with fixed sensor settings, moving currentStep from 0 to 5 across
 * calls to SetMeasuredState. The constructor already requests a max read, so step 0 checks it and
 * starts the matrix reads. Steps 1 to 3 capture white, red, green and blue at lumRange 0, 1/3 and
 * 2/3, and check each set against a backlight level. Step 4 sorts the ramp, fills the AMS arrays
 * and joins all readings. ValidateData passes only when monotonicity and all four gamut flags
 * hold, and a lid-open event signals manualResetEvent.
 */
using CalAppPlatform;
using CalBinding;
using hpdca.ux;
using hpdca.ux.Common;
using hpdca.ux.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    public class FactoryCalCommandHPDCA_C6 : FactoryCalCommandHPDCA, IHandleEvent<LaptopLidStateChanged>
    {
        #region Constructor(s)
        public FactoryCalCommandHPDCA_C6() : base()
        {

        }

        public FactoryCalCommandHPDCA_C6(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets) : base(legacyInfo, profilePath, factoryTargets)
        {
            bIsAMS = false;
            bIsAMSDataCommand = false;
            currentStep = 0;
            SetMaxRead();
            lumRange = 1;
            MinPeakMet = false;
            AGAIN = 0x04;
            ATIME = 0xFF;
            AMSMatrixVersion = 30;
            // A fixed seven-level list is used here instead of the active luminance ramp.
            amsLevels = new ushort[] { 0, 10, 41, 84, 163, 236, 255 };
            InitAMSLevels();
            lumRange = 1;
            MinPeakMet = false;
            BlockingType = BlockingStatusTypes.ReadBasedMessage;

            // With 5 active luminance bits this is 12 + 4 * 4 + 1 = 29. Steps 0 to 3 each subtract
            // 4 and step 4 sets it to 0.
            ReadsRemaing = 12 + (CubeData.LuminanceRamps.CountActiveBits() - 1) * 4 + 1;
            StatusMessage = "{r} Reads remaining";
        }
        #endregion
        #region Protected and Private Methods
        /// <summary>
        /// Same index setup as the AMS commands, built from the highest and lowest active levels.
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
        /// Read positions come from GetCalAMSPoints.
        /// </summary>
        protected override void SetC6SensorCalibrationRead()
        {
            List<int> GetList = new List<int>();
            List<int> GetCalList = GetCalAMSPoints().ToList();
            _CurrentReadPositions = GetCalAMSPoints();
            BlockingType = BlockingStatusTypes.ReadBasedMessage;
        }
        /// <summary>
        /// Ignored while needsReset is set or before initialization. Once currentStep is 5, no case
        /// matches and later calls do nothing.
        /// </summary>
        public override void SetMeasuredState(CalDisplay display)
        {
            if (!needsReset && _IsInitialized)
            {
                switch (currentStep)
                {
                    case 0:
                        // Checks the white patch from the max read requested in the constructor.
                        VerifyMaxRead(CubeData.GetSingleMeasure(WIndex).XYZ_xy);
                        currentStep = 1;
                        // lumRange is 0 when SetMatrixRead requests the first matrix reads. Each
                        // later case sets the range for the reads it leaves pending.
                        lumRange = 0;
                        ReadsRemaing -= 4;
                        SetMatrixRead();
                        break;
                    case 1:
                        minReadings = new XYZ_xy[] {
                    CubeData.GetSingleMeasure(WIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(RIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(GIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                        // Steps 1 to 3 index BacklightLevels at 0, 1 and 2 without a count check,
                        // so it needs at least three entries.
                        minGamut = ValidateWRGB(minReadings, BacklightLevels[0]);
                        currentStep = 2;
                        lumRange = 1.0 / 3;
                        ReadsRemaing -= 4;
                        break;
                    case 2:
                        oneThirdReadings = new XYZ_xy[] {
                    CubeData.GetSingleMeasure(WIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(RIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(GIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                        firstThridGamut = ValidateWRGB(oneThirdReadings, BacklightLevels[1]);
                        currentStep = 3;
                        lumRange = 2.0 / 3;
                        ReadsRemaing -= 4;
                        break;
                    case 3:
                        twoThirdReadings = new XYZ_xy[] {
                    CubeData.GetSingleMeasure(WIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(RIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(GIndex).XYZ_xy,
                    CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                        secondThirdGamut = ValidateWRGB(twoThirdReadings, BacklightLevels[2]);
                        currentStep = 4;
                        lumRange = 1;
                        ReadsRemaing -= 4;
                        // Called after the last WRGB pass, before step 4 sorts the ramp data.
                        UpdateReadSteps();
                        break;
                    case 4:
                        RampReadings = GetSortedCubeData(CubeData, out isMonotonicRamps);
                        FillAMSArrayData1();


                        currentStep = 5;
                        // AllReadings keeps a fixed order: 4 readings at lumRange 0, then 4 at
                        // 1/3, then 4 at 2/3, each as white, red, green and blue, followed by the
                        // sorted ramp. So index 5 is red at 1/3.
                        List<XYZ_xy> readings = new List<XYZ_xy>();
                        readings.AddRange(minReadings);
                        readings.AddRange(oneThirdReadings);
                        readings.AddRange(twoThirdReadings);
                        readings.AddRange(RampReadings);

                        AllReadings = readings.ToArray();

                        AllComplete = true;
                        _CurrentReadPositions = new int[] { };
                        ReadsRemaing = 0;
                        break;
                }
            }
        }
        /// <summary>
        /// Each failing check writes its own message, so several can appear for one run. The
        /// BacklightLevels count guards only decide whether a message is written, and the result
        /// still needs every flag to be true.
        /// </summary>
        protected override bool ValidateData()
        {
            if (!isMonotonicRamps)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, "***Failure*** profile data does not appear to monotonic.");
            }

            if (!minGamut && BacklightLevels.Count >= 1)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, String.Format("***Failure*** gamut does not appear to match at backlight {0}.", BacklightLevels[0]));
            }
            if (!firstThridGamut && BacklightLevels.Count >= 2)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, String.Format("***Failure*** gamut does not appear to match at backlight {0}.", BacklightLevels[1]));
            }
            if (!secondThirdGamut && BacklightLevels.Count >= 3)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, String.Format("***Failure*** gamut does not appear to match at backlight {0}.", BacklightLevels[2]));
            }
            if (!maxGamut)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, "***Failure*** gamut does not appear to match at backlight 100.");
            }
            if (isMonotonicRamps && minGamut && firstThridGamut && secondThirdGamut && maxGamut)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DBGuxDialogBox, "Measurements Completed Successfully.");
                return true;
            }

            return false;
        }

        #endregion
        #region Eventing
        /// <summary>
        /// Only an Open state signals manualResetEvent; other states are ignored.
        /// </summary>
        public void Handle(LaptopLidStateChanged message)
        {
            if (message.NewState == LaptopLidState.Open)
            {
                manualResetEvent.Set();
            }
        }
        #endregion
    }

}
