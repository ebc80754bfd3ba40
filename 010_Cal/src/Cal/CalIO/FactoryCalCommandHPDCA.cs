namespace Cal.CalIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;


    using CalAppPlatform;

    using hpdca.ux.Common;
    using hpdca.ux.Events;

    /// <summary>
    /// Factory calibration command. It checks peak luminance first, then reads W, R, G and B ramps
    /// at several backlight levels and validates monotonic rise, contrast and primary colour
    /// points.
    /// </summary>
    public class FactoryCalCommandHPDCA :
        DisplayCommand, IFixedReadCommand
    {
        protected CalDisplay display;
        protected readonly CubeDataSet CubeData;
        protected readonly AMSDataSet AMSData;
        protected CubeCalibrationParameters CalibrationParameters;
        protected AMSCalibrationParameters hpCalibrationParameters;
        protected IOptions OptionInfo;
        protected IOptions OptionInfoAMS;
        protected int currentStep;
        protected double lumRange;
        public ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        private RangedDisplayControl luminanceControl;

        public MeterHardwareResponse meterResponseBackup;
        protected FactoryTargets factoryTargets;


        protected bool needInitLevels = true;
        public ushort[] amsLevels;
        public ushort[] si2Levels;

        private int[] calAMSPoints;
        public double[] amsCalibrationMatrix;



        public Dictionary<int, XYZ_xy> dictReadings_C6;
        public Dictionary<int, XYZ_xy> dictReadings_AMS1;
        public Dictionary<int, XYZ_IR_Rad> dictReadings_AMS2;
        public Dictionary<int, XYZ_IR_Rad> dictReadings_AMS2_Ordered;


        /// <summary>
        /// Gets a value indicating whether all complete.
        /// </summary>
        public bool AllComplete { get; protected set; }

        /// <summary>
        /// Gets the profile path.
        /// </summary>
        public string ProfilePath { get; protected set; }

        /// <summary>
        /// Gets the reads remaing.
        /// </summary>
        public int ReadsRemaing { get; set; }

        protected int WIndex;
        protected int RIndex;
        protected int GIndex;
        protected int BIndex;

        /// <summary>
        /// Gets the min readings.
        /// </summary>
        public XYZ_xy[] minReadings { get; protected set; }

        /// <summary>
        /// Gets the one third readings.
        /// </summary>
        public XYZ_xy[] oneThirdReadings { get; protected set; }

        /// <summary>
        /// Gets the two third readings.
        /// </summary>
        public XYZ_xy[] twoThirdReadings { get; protected set; }

        /// <summary>
        /// Gets the Ramp readings.
        /// </summary>
        public XYZ_xy[] RampReadings { get; protected set; }


        public XYZ_IR_Rad[] RampReadingsAMS { get; protected set; }
        public XYZ_xy[] hpdcaC6Readings { get; protected set; }
        public XYZ_IR_Rad[] hpdcaAmsReadings { get; protected set; }

        /// <summary>
        /// Gets the all readings.
        /// </summary>
        public XYZ_xy[] AllReadings { get; protected set; }

        /// <summary>
        /// Gets the all readingsAMS.
        /// </summary>
        public XYZ_IR_Rad[] AllReadingsAMS { get; protected set; }

        /// <summary>
        /// Gets the backlight levels.
        /// </summary>
        public List<double> BacklightLevels { get; protected set; }

        /// <summary>
        /// Gets the AMS matrix version.
        /// </summary>
        /// <value>
        /// The ams matrix version.
        /// </value>
        public short AMSMatrixVersion { get; protected set; }
        /// <summary>
        /// Gets the again.
        /// </summary>
        /// <value>
        /// The again.
        /// </value>
        public byte AGAIN { get; protected set; }
        /// <summary>
        /// Gets the atime.
        /// </summary>
        /// <value>
        /// The atime.
        /// </value>
        public short ATIME { get; protected set; }

        protected ushort[] originalChromaRamp;

        public bool isMonotonicRamps;
        public bool minGamut;
        public bool firstThridGamut;
        public bool secondThirdGamut;
        public bool maxGamut;
        public bool MinPeakMet { get; protected set; }

        //sensor type -bool
        public bool bIsAMS { get; protected set; }

        public bool bIsAMSDataCommand { get; protected set; }

        protected bool _IsInitialized;
        protected bool WrittenFinalLUT;
        public bool _CompletedSuccessfully;
        protected bool brightnessIsSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryCalCommandHPDCA"/> class.
        /// </summary>
        public FactoryCalCommandHPDCA()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryCalCommandHPDCA"/> class.
        /// </summary>
        /// <param name="legacyInfo">The legacy information.</param>
        /// <param name="profilePath">The profile path.</param>
        /// <param name="factoryTargets">The factory targets.</param>
        /// <exception cref="System.ArgumentNullException">factoryTargets</exception>
        public FactoryCalCommandHPDCA(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets)
        {
            // Targets are used by every check, so a missing set is rejected up front.
            if (factoryTargets == null) { throw new ArgumentNullException(nameof(factoryTargets)); }

            this.factoryTargets = factoryTargets;

            this.CalibrationParameters = legacyInfo;
            this.CubeData = this.CalibrationParameters.CubeData;
            this.OptionInfo = this.CalibrationParameters.OptionInfo;
            this.display = legacyInfo.Display;
            this.ReadsBlack = true;
            this.ReadsWhite = true;
            this.ProfilePath = profilePath;

            string key = this.display.LuminanceControl;
            if (this.display.AvailableControls.ContainsKey(key))
            {
                this.luminanceControl = this.display.AvailableControls[key] as RangedDisplayControl;
                if (this.luminanceControl != null)
                {
                    AutomatiableControlDescription description = new AutomatiableControlDescription();

                    description.Min = this.luminanceControl.Min;
                    description.Max = this.luminanceControl.Max;
                    description.StepNative = this.luminanceControl.Increment;
                    description.StepSize = this.luminanceControl.Increment;
                    description.Default = this.luminanceControl.DefaultValue;

                }
            }


            this.BacklightLevels = new List<double>();
            // The instance subscribes to the shared aggregator so it can receive the hpdca events.
            hpdca.ux.Common.EventAggregator.Instance.Subscribe(this);

            // Starts with only the white read, so the first measurement is the peak check.
            this.SetMaxRead();
            this.lumRange = 1.0;
            this.MinPeakMet = false;
            this.BlockingType = BlockingStatusTypes.ReadBasedMessage;

            this.dictReadings_C6 = new Dictionary<int, XYZ_xy>();
            this.dictReadings_AMS1 = new Dictionary<int, XYZ_xy>();
            this.dictReadings_AMS2 = new Dictionary<int, XYZ_IR_Rad>();
            this.dictReadings_AMS2_Ordered = new Dictionary<int, XYZ_IR_Rad>();


        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryCalCommandHPDCA"/> class.
        /// </summary>
        /// <param name="legacyInfo">The legacy information.</param>
        /// <param name="profilePath">The profile path.</param>
        /// <param name="factoryTargets">The factory targets.</param>
        /// <exception cref="System.ArgumentNullException">factoryTargets</exception>
        public FactoryCalCommandHPDCA(AMSCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets)
        {
            if (factoryTargets == null) { throw new ArgumentNullException(nameof(factoryTargets)); }

            this.factoryTargets = factoryTargets;

            // The AMS constructor sets AMSData and leaves CubeData unset; any member that reads
            // CubeData needs a cube-based instance.
            this.hpCalibrationParameters = legacyInfo;
            this.AMSData = this.hpCalibrationParameters.AMSData;
            this.OptionInfoAMS = this.hpCalibrationParameters.OptionInfo;
            this.display = legacyInfo.Display;
            this.ReadsBlack = true;
            this.ReadsWhite = true;
            this.ProfilePath = profilePath;

            string key = this.display.LuminanceControl;
            if (this.display.AvailableControls.ContainsKey(key))
            {
                this.luminanceControl = this.display.AvailableControls[key] as RangedDisplayControl;
                if (this.luminanceControl != null)
                {
                    AutomatiableControlDescription description = new AutomatiableControlDescription();

                    description.Min = this.luminanceControl.Min;
                    description.Max = this.luminanceControl.Max;
                    description.StepNative = this.luminanceControl.Increment;
                    description.StepSize = this.luminanceControl.Increment;
                    description.Default = this.luminanceControl.DefaultValue;

                }
            }


            this.BacklightLevels = new List<double>();
            hpdca.ux.Common.EventAggregator.Instance.Subscribe(this);

            this.SetMaxRead();
            this.lumRange = 1.0;
            this.MinPeakMet = false;
            this.BlockingType = BlockingStatusTypes.ReadBasedMessage;

            this.dictReadings_AMS1 = new Dictionary<int, XYZ_xy>();
            this.dictReadings_AMS2 = new Dictionary<int, XYZ_IR_Rad>();
        }


        protected bool needsReset = true;

        /// <summary>
        /// Read positions set in Init, and changed over time
        /// </summary>
        protected int[] _CurrentReadPositions = new int[0];


        /// <summary>
        /// Initializes the levels.
        /// </summary>
        protected virtual void InitLevels()
        {
            // Double-checked lock: the unlocked test skips the lock once levels exist, and the
            // second test stops two callers from both building them.
            if (!this.needInitLevels) { return; }

            lock (this)
            {
                if (!this.needInitLevels) { return; }

                // Ramp indexes are read from the cube's active luminance ramps, so the four corner
                // positions below always land on levels that the cube will measure.
                originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();

                ushort maxIndex = originalChromaRamp.Max();
                ushort minIndex = originalChromaRamp.Min();

                // White is full drive on all three channels; each primary is full drive on one
                // channel with the other two held at the lowest ramp level.
                WIndex = CubeCollection.PackTo32Bit(maxIndex, maxIndex, maxIndex);
                RIndex = CubeCollection.PackTo32Bit(maxIndex, minIndex, minIndex);
                GIndex = CubeCollection.PackTo32Bit(minIndex, maxIndex, minIndex);
                BIndex = CubeCollection.PackTo32Bit(minIndex, minIndex, maxIndex);
            }
        }

        /// <summary>
        /// Sets the maximum reads.
        /// </summary>
        protected void SetMaxRead()
        {
            // InitLevels must run before WIndex is read, or the read position would be packed from
            // an unset index.
            InitLevels();

            List<int> ReadLevels = new List<int>();
            ReadLevels.Add(WIndex);

            // Only the white corner is read at first, which is the one reading VerifyMaxRead needs
            // to judge peak luminance.
            this._CurrentReadPositions = ReadLevels.Distinct().ToArray();
        }

        /// <summary>
        /// Sets the matrix reads.
        /// </summary>
        protected void SetMatrixRead()
        {
            InitLevels();
            List<int> ReadLevels = new List<int>();
            ReadLevels.Add(WIndex);
            ReadLevels.Add(RIndex);
            ReadLevels.Add(GIndex);
            ReadLevels.Add(BIndex);

            // Distinct keeps one read per packed position, so corners that pack to the same value
            // are measured only once.
            this._CurrentReadPositions = ReadLevels.Distinct().ToArray();
        }

        /// <summary>
        /// Updates the read steps.
        /// </summary>
        protected virtual void UpdateReadSteps()
        {


            originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();

            ushort maxIndex = originalChromaRamp.Max();
            ushort minIndex = originalChromaRamp.Min();
            


            // The black level is only worth reading when measured black is used or black is
            // adjusted to target.
            bool readRampBlack = this.OptionInfo.UseMeasuredBlack || this.OptionInfo.AdjustBlackToTarget;

            List<int> ReadLevels = new List<int>();


            foreach (var item in originalChromaRamp)
            {
                if (!readRampBlack && item == minIndex)
                {
                    continue;
                }

                // Each ramp level adds four reads: grey, then red, green and blue at that level
                // with the other channels at minimum.
                ReadLevels.Add(CubeCollection.PackTo32Bit(item, item, item));
                ReadLevels.Add(CubeCollection.PackTo32Bit(item, minIndex, minIndex));
                ReadLevels.Add(CubeCollection.PackTo32Bit(minIndex, item, minIndex));
                ReadLevels.Add(CubeCollection.PackTo32Bit(minIndex, minIndex, item));
            }


            // At the minimum level all four packs are the same (min, min, min), so Distinct
            // reduces them to one read. For 8 levels with black included this gives 1 + 7 × 4 = 29
            // positions.
            this._CurrentReadPositions = ReadLevels.Distinct().ToArray();
            this.BlockingType = BlockingStatusTypes.ReadBasedMessage;
        }

        /// <summary>
        /// Updates the AMS read steps.
        /// </summary>
        protected virtual void UpdateAMSReadSteps()
        {
            originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            amsLevels = originalChromaRamp;




        }

        /// <summary>
        /// Sets for C6 sensor calibration read.
        /// </summary>
        protected virtual void SetC6SensorCalibrationRead()
        {

        }

        /// <summary>
        /// Sets the AMS sensor calibration read.
        /// </summary>
        protected virtual void SetAMSSensorCalibrationRead()
        {

        }

        /// <summary>
        /// Initializes the ams levels.
        /// </summary>
        protected void InitAMSLevels()
        {
            // Builds 24 packed positions: 4 colour groups (white, red, green, blue) of 6 levels
            // each. amsLevels must hold at least 7 entries, because j runs from 6 down to 1 and
            // index 0 is never used.
            this.calAMSPoints = new int[24];
            this.amsCalibrationMatrix = new double[15];


            ushort lowValue = 0;

            int ctr = 0;
            for (int i = 0; i < 4; i++)
            {
                // ctr runs 0 to 23 across both loops, so each group of six takes levels from
                // highest (index 6) to lowest (index 1).
                for (int j = 6; j >= 1; ctr++, j--)
                {
                    switch (ctr)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            calAMSPoints[ctr] = CubeCollection.PackTo32Bit(amsLevels[j], amsLevels[j], amsLevels[j]);
                            break;
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                            // The channels that are off use lowValue 0 here, not the ramp minimum
                            // that the cube read positions use.
                            calAMSPoints[ctr] = CubeCollection.PackTo32Bit(amsLevels[j], lowValue, lowValue);
                            break;
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17:
                            calAMSPoints[ctr] = CubeCollection.PackTo32Bit(lowValue, amsLevels[j], lowValue);
                            break;
                        case 18:
                        case 19:
                        case 20:
                        case 21:
                        case 22:
                        case 23:
                            calAMSPoints[ctr] = CubeCollection.PackTo32Bit(lowValue, lowValue, amsLevels[j]);
                            break;
                        default:
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Sets the measured state.
        /// </summary>
        /// <param name="display">The display.</param>
        public override void SetMeasuredState(CalDisplay display)
        {
        }

        /// <summary>
        /// Gets the sorted cube data.
        /// </summary>
        /// <param name="cubeData">The cube data.</param>
        /// <param name="isMonotonic">if set to <c>true</c> [is monotonic].</param>
        /// <returns></returns>
        protected XYZ_xy[] GetSortedCubeData(CubeDataSet cubeData, out bool isMonotonic)
        {
            // Starts true and is ANDed with each check, so a single failed check anywhere makes
            // the result false.
            isMonotonic = true;

            List<XYZ_xy> l = new List<XYZ_xy>();

            ushort[] ramps = cubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();

            // Takes the first and last active index as min and max, so the ramps must come back
            // sorted ascending.
            ushort minRamp = ramps[0];
            ushort maxRamp = ramps.Last();

            XYZ_xy minLine = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(minRamp, minRamp, minRamp)).XYZ_xy;
            XYZ_xy maxLine = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(maxRamp, maxRamp, maxRamp)).XYZ_xy;
            XYZ_xy RedMaxLine = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(maxRamp, minRamp, minRamp)).XYZ_xy;
            XYZ_xy GreeMaxLine = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(minRamp, maxRamp, minRamp)).XYZ_xy;
            XYZ_xy BlueMaxLine = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(minRamp, minRamp, maxRamp)).XYZ_xy;
            l.Add(minLine);

            // Contrast check: black Y must be below peak Y divided by the contrast target.
            // Example: peak 300 with CR 1000 requires black below 0.3.
            isMonotonic &= minLine.Y < maxLine.Y / this.factoryTargets.CR;
            if (!isMonotonic)
            {
                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format("***Contrast ratio is low {0}, {1}", minLine.Y.ToString("0.0000"), maxLine.Y.ToString("0.0000"))); //output message to debug string
            }
            // Every colour starts its comparison from the black reading, because black is the
            // common lowest point of all four ramps.
            XYZ_xy lastMaxLine = minLine;
            XYZ_xy lastRedMaxLine = minLine;
            XYZ_xy lastGreeMaxLine = minLine;
            XYZ_xy lastBlueMaxLine = minLine;

            //from lowest to highest, skipping the lowest ramp level already read above
            for (int i = 1; i < ramps.Length; i++)
            {
                ushort ramp = ramps[i];

                int pos = CubeCollection.PackTo32Bit(ramp, ramp, ramp);
                var PointA = cubeData.GetSingleMeasure(pos);
                XYZ_xy PointB = PointA.XYZ_xy;

                int pos1 = CubeCollection.PackTo32Bit(ramp, minRamp, minRamp);
                XYZ_xy Red = cubeData.GetSingleMeasure(pos1).XYZ_xy;

                int pos2 = CubeCollection.PackTo32Bit(minRamp, ramp, minRamp);
                XYZ_xy Green = cubeData.GetSingleMeasure(pos2).XYZ_xy;

                int pos3 = CubeCollection.PackTo32Bit(minRamp, minRamp, ramp);
                XYZ_xy Blue = cubeData.GetSingleMeasure(pos3).XYZ_xy;

                // Output order is black first, then W, R, G, B for each higher level, so n levels
                // give 1 + 4 × (n − 1) readings.
                l.Add(PointB);
                l.Add(Red);
                l.Add(Green);
                l.Add(Blue);

                isMonotonic &= VerifyMonotonicPoints(GamutColor.Luminance, ramp, maxLine, lastMaxLine, PointB);
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Red, ramp, RedMaxLine, lastRedMaxLine, Red);
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Green, ramp, GreeMaxLine, lastGreeMaxLine, Green);
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Blue, ramp, BlueMaxLine, lastBlueMaxLine, Blue);


                lastMaxLine = PointB;
                lastRedMaxLine = Red;
                lastGreeMaxLine = Green;
                lastBlueMaxLine = Blue;

                //Add Read data to Dictionary to keep Ramp associated with data.
                this.dictReadings_C6.Add(pos, PointB);
                this.dictReadings_C6.Add(pos1, Red);
                this.dictReadings_C6.Add(pos2, Green);
                this.dictReadings_C6.Add(pos3, Blue);

            }

            // The last loop values are the full-drive readings. BacklightLevels.Last() throws on
            // an empty list, so at least one backlight level must be recorded first.
            this.maxGamut = ValidateWRGB(new XYZ_xy[] { lastMaxLine, lastRedMaxLine, lastGreeMaxLine, lastBlueMaxLine },
                this.BacklightLevels.Last());

            //return sorted readings
            return l.ToArray();
        }



        /// <summary>
        /// Gets the sorted cube data amS1.
        /// </summary>
        /// <param name="cubeData">The cube data.</param>
        /// <param name="isMonotonic">if set to <c>true</c> [is monotonic].</param>
        /// <returns></returns>
        protected XYZ_xy[] GetSortedCubeDataAMS1(CubeDataSet cubeData, out bool isMonotonic)
        {
            // Same walk as GetSortedCubeData without the contrast check; the readings go into
            // dictReadings_AMS1 instead.
            isMonotonic = true;

            List<XYZ_xy> readDataList = new List<XYZ_xy>();

            ushort[] arrIndexes = cubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();



            ushort minIndex = arrIndexes[0];
            ushort maxIndex = arrIndexes.Last();

            XYZ_xy pointBlack = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(minIndex, minIndex, minIndex)).XYZ_xy;
            XYZ_xy pointMax = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(maxIndex, maxIndex, maxIndex)).XYZ_xy;
            XYZ_xy pointMaxRed = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(maxIndex, minIndex, minIndex)).XYZ_xy;
            XYZ_xy pointMaxGreen = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(minIndex, maxIndex, minIndex)).XYZ_xy;
            XYZ_xy pointMaxBlue = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(minIndex, minIndex, maxIndex)).XYZ_xy;


            readDataList.Add(pointBlack);
            XYZ_xy lastMaxLine = pointBlack;
            XYZ_xy lastRedMaxLine = pointBlack;
            XYZ_xy lastGreeMaxLine = pointBlack;
            XYZ_xy lastBlueMaxLine = pointBlack;


            //from lowest to highest, skipping the lowest ramp level already read above
            for (int i = 1; i < arrIndexes.Length; i++)
            {

                ushort currentRampIndex = arrIndexes[i];

                int packedData = CubeCollection.PackTo32Bit(currentRampIndex, currentRampIndex, currentRampIndex);
                XYZ_xy pointRecentMax = cubeData.GetSingleMeasure(packedData).XYZ_xy;

                int packedData1 = CubeCollection.PackTo32Bit(currentRampIndex, minIndex, minIndex);
                XYZ_xy pointRed = cubeData.GetSingleMeasure(packedData1).XYZ_xy;

                int packedData2 = CubeCollection.PackTo32Bit(minIndex, currentRampIndex, minIndex);
                XYZ_xy pointGreen = cubeData.GetSingleMeasure(packedData2).XYZ_xy;

                int packedData3 = CubeCollection.PackTo32Bit(minIndex, minIndex, currentRampIndex);
                XYZ_xy pointBlue = cubeData.GetSingleMeasure(packedData3).XYZ_xy;

                readDataList.Add(pointRecentMax);
                readDataList.Add(pointRed);
                readDataList.Add(pointGreen);
                readDataList.Add(pointBlue);

                //if only one non-monotonic is detected, this value is returned
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Luminance, currentRampIndex, pointMax, lastMaxLine, pointRecentMax);
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Red, currentRampIndex, pointMaxRed, lastRedMaxLine, pointRed);
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Green, currentRampIndex, pointMaxGreen, lastGreeMaxLine, pointGreen);
                isMonotonic &= VerifyMonotonicPoints(GamutColor.Blue, currentRampIndex, pointMaxBlue, lastBlueMaxLine, pointBlue);


                lastMaxLine = pointRecentMax;
                lastRedMaxLine = pointRed;
                lastGreeMaxLine = pointGreen;
                lastBlueMaxLine = pointBlue;


                //Add Read data to Dictionary to keep Ramp associated with data.
                this.dictReadings_AMS1.Add(packedData, pointRecentMax);
                this.dictReadings_AMS1.Add(packedData1, pointRed);
                this.dictReadings_AMS1.Add(packedData2, pointGreen);
                this.dictReadings_AMS1.Add(packedData3, pointBlue);

            }

            this.maxGamut = ValidateWRGB(new XYZ_xy[] { lastMaxLine, lastRedMaxLine, lastGreeMaxLine, lastBlueMaxLine },
                this.BacklightLevels.Last());



            //return sorted readings list
            if (isMonotonic)
            {
                isMonotonicRamps = true;
            }



            return readDataList.ToArray();

        }

        /// <summary>
        /// Fills the AMS arrayData1.
        /// </summary>
        public void FillAMSArrayData1()
        {
            // Needs calAMSPoints from InitAMSLevels. Positions missing from dictReadings_C6 leave
            // a null slot in the 24-entry array.
            this.hpdcaC6Readings = new XYZ_xy[24];

            for (int i = 0; i < 24; i++)
            {
                XYZ_xy value;

                if (this.dictReadings_C6.TryGetValue(this.calAMSPoints[i], out value))
                {
                    this.hpdcaC6Readings[i] = value;
                    // Add throws if dictReadings_AMS1 already holds this position, for example one
                    // stored by GetSortedCubeDataAMS1.
                    this.dictReadings_AMS1.Add(this.calAMSPoints[i], value);
                }
            }
        }


        /// <summary>
        /// Fills the AMS array 2.
        /// </summary>
        public void FillAMSArrayData2()
        {
            // Output slots follow the calAMSPoints order, so entry i pairs with
            // hpdcaC6Readings[i].
            this.hpdcaAmsReadings = new XYZ_IR_Rad[24];

            for (int i = 0; i < 24; i++)
            {
                XYZ_IR_Rad value;

                if (this.dictReadings_AMS2.TryGetValue(this.calAMSPoints[i], out value))
                {
                    this.hpdcaAmsReadings[i] = value;
                    this.dictReadings_AMS2_Ordered.Add(this.calAMSPoints[i], value);
                }
            }

            // This is the last step of data collection: it announces completion and marks the
            // command as finished.
            EventAggregator.Instance.Publish(new DataAcquisitionCompleteEvent(true));
            this.WrittenFinalLUT = true;

        }


        /// <summary>
        /// Verifies the monotonic points.
        /// </summary>
        /// <param name="colorName">Name of the color.</param>
        /// <param name="level">The level.</param>
        /// <param name="maxPoint">The maximum point.</param>
        /// <param name="lastPoint">The last point.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        protected static bool VerifyMonotonicPoints(GamutColor colorName, int level, XYZ_xy maxPoint, XYZ_xy lastPoint, XYZ_xy currentPoint)
        {
            bool isMonotonic = false;

            // A point passes only inside this branch. X, Y and Z must all rise, then chromaticity
            // must lie between the previous and the full-drive point with a 0.005 allowance.
            if (lastPoint.X < currentPoint.X && lastPoint.Y < currentPoint.Y && lastPoint.Z < currentPoint.Z)
            {
                if (currentPoint.x.AlmostInRange(Math.Min(lastPoint.x, maxPoint.x), Math.Max(lastPoint.x, maxPoint.x), 0.005)
                    && currentPoint.y.AlmostInRange(Math.Min(lastPoint.y, maxPoint.y), Math.Max(lastPoint.y, maxPoint.y), 0.005)
                    && lastPoint.Y < currentPoint.Y)
                {
                    return true;
                }
                else if (colorName == GamutColor.Luminance && lastPoint.Y < currentPoint.Y)
                {
                    return true;
                }

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format("***Last " + colorName + " " + level + " {0}, {1}, {2}", lastPoint.X.ToString("0.##"), lastPoint.Y.ToString("0.##"), lastPoint.Z.ToString("0.##"))); //output message to debug string

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format("***Current " + colorName + " " + level + " {0}, {1}, {2}", currentPoint.X.ToString("0.##"), currentPoint.Y.ToString("0.##"), currentPoint.Z.ToString("0.##"))); //output message to debug string

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format("***Not in range, val {0}, {1}->{2}", currentPoint.x.ToString("0.0000"), Math.Min(lastPoint.x, maxPoint.x).ToString("0.0000"), Math.Max(lastPoint.x, maxPoint.x).ToString("0.0000"))); //output message to debug string

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format("***Not in range, val {0}, {1}->{2}", currentPoint.y.ToString("0.0000"), Math.Min(lastPoint.y, maxPoint.y).ToString("0.0000"), Math.Max(lastPoint.y, maxPoint.y).ToString("0.0000"))); //output message to debug string
                isMonotonic = false;
            }

            return isMonotonic;
        }


        /// <summary>
        /// Gets the lum value.
        /// </summary>
        /// <param name="percent">The percent.</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="step">The step.</param>
        /// <returns></returns>
        protected int GetLumVal(double percent, double min, double max, double step)
        {
            // Maps a 0–1 fraction onto the upper part of the control range, with the lowest fifth
            // snapped to step. Example: min 0, max 100, step 1 gives pcMin 20 and pcMax 80, so 1.0
            // → 100 and 0.5 → 60.
            double pcMin = (Math.Round((max - min) / 5.0 / step) * step) + min;
            double pcMax = max - pcMin;
            // The value is truncated to int after being rounded to the step.
            int percentAsChar = (int)((Math.Round(percent * pcMax / step) * step) + pcMin);

            return percentAsChar;
        }


        /// <summary>
        /// Gets the display command.
        /// </summary>
        /// <value>
        /// The display command type.
        /// </value>
        public override DisplayCommandTypes DisplayCommandType
        {
            get
            {
                return DisplayCommandTypes.FullCubeCal;
            }
        }

        /// <summary>
        /// Gets the type of the run.
        /// </summary>
        /// <value>
        /// The type of the run.
        /// </value>
        internal override RunType RunType
        {
            get
            {
                return RunType.Cube;
            }
        }





        /// <summary>
        /// Currents the read positions.
        /// </summary>
        /// <returns></returns>
        internal override int[] CurrentReadPositions()
        {
            // Nothing is read until a brightness command has been issued, so the reset pass never
            // takes meter readings.
            if (this.brightnessIsSet)
            {
                return this._CurrentReadPositions;
            }
            return new int[0];
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        internal override bool IsInitialized
        {
            get
            {
                // While the reset is still pending this reports true, which lets the command be
                // run to issue that reset.
                if (this.needsReset == false)
                {
                    if (!this._IsInitialized)
                    {
                        this._IsInitialized = true;
                    }

                    return this._IsInitialized;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FactoryCalCommandHPDCA"/> is complete.
        /// </summary>
        /// <value>
        ///   <c>true</c> if complete; otherwise, <c>false</c>.
        /// </value>
        public override bool Completed
        {
            get
            {
                if (!this.WrittenFinalLUT) { return false; }

                return this.WrittenFinalLUT;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FactoryCalCommandHPDCA"/> is successful.
        /// </summary>
        /// <value>
        ///   <c>true</c> if successful; otherwise, <c>false</c>.
        /// </value>
        public override bool CompletedSuccessfully
        {
            get
            {
                return this._CompletedSuccessfully;
            }
        }

        /// <summary>
        /// Gets the current io command.
        /// </summary>
        /// <returns></returns>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {

            // The first call always sends a full reset; later calls set brightness or finish.
            if (needsReset)
            {
                this.needsReset = false;
                return new Reset_Full_Command();
            }

            // Once reads are complete, or when the display has no ranged luminance control to
            // step, ValidateData runs a single time here and a no-op is returned to close the
            // sequence.
            if (this.AllComplete || this.luminanceControl == null)
            {
                this.WrittenFinalLUT = true;
                this._CompletedSuccessfully = this.ValidateData();

                return new NoOperationCommand();
            }


            // Setting this flag opens CurrentReadPositions for the reads that follow this
            // brightness command.
            this.brightnessIsSet = true;
            this.needsReset = false; //ensures it cannot read more than once.

            // Uses the ranged luminance control found in the constructor.
            var min = this.luminanceControl.Min;
            var max = this.luminanceControl.Max;
            var step = this.luminanceControl.Increment;

            // lumRange starts at 1.0, so the first brightness sent is the control maximum.
            double percentAsChar = this.GetLumVal(this.lumRange, min, max, step);

            // A level is recorded only after the peak check has passed, and only once, so the
            // peak-check setting is not listed until MinPeakMet is true.
            if (this.BacklightLevels.Contains(percentAsChar) == false && this.MinPeakMet)
            {
                this.BacklightLevels.Add(percentAsChar);
            }

            // The last two arguments are passed on to the control command as given (true and
            // 3000).
            return new SetStandardControlCommand(this.luminanceControl.Key, percentAsChar, true, 3000);
        }

        /// <summary>
        /// Verifies the max read.
        /// </summary>
        /// <param name="maxRead">The maximum read.</param>
        protected virtual void VerifyMaxRead(XYZ_xy maxRead)
        {
            // Peak below spec ends the whole run at once as a failure, without reading any further
            // levels.
            if (maxRead.Y < this.factoryTargets.MaxY)
            {
                this.AllComplete = true;
                this.WrittenFinalLUT = true;
                this._CompletedSuccessfully = false;
                this.MinPeakMet = false;

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format("***Failure*** Display peak luminance is {0} is below the minimum spec of {1}", maxRead.Y.ToString("0.#"), this.factoryTargets.MaxY.ToString("0")));
            }
            else
            {
                this.MinPeakMet = true;
            }
        }


        /// <summary>
        /// Validates the wrgb.
        /// </summary>
        /// <param name="wrgb">The WRGB.</param>
        /// <param name="backlightLevel">The backlight level.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">wrgb must be 4 elements long.</exception>
        protected virtual bool ValidateWRGB(XYZ_xy[] wrgb, double backlightLevel)
        {
            // Index 0 (white) is not checked against targets; only red, green and blue are
            // compared to their xy targets.
            bool retVal = true;
            if (wrgb.Length != 4)
            {
                throw new Exception("wrgb must be 4 elements long.");
            }

            retVal &= TestColor("Red", backlightLevel, wrgb[1], this.factoryTargets.Red_x, this.factoryTargets.Red_y, this.factoryTargets.xy_Tolerences);
            retVal &= TestColor("Green", backlightLevel, wrgb[2], this.factoryTargets.Green_x, this.factoryTargets.Green_y, this.factoryTargets.xy_Tolerences);
            retVal &= TestColor("Blue", backlightLevel, wrgb[3], this.factoryTargets.Blue_x, this.factoryTargets.Blue_y, this.factoryTargets.xy_Tolerences);

            return retVal;
        }


        /// <summary>
        /// Tests the color.
        /// </summary>
        /// <param name="ColorName">Name of the color.</param>
        /// <param name="backlight">The backlight.</param>
        /// <param name="measured">The measured.</param>
        /// <param name="target_x">The target x.</param>
        /// <param name="target_y">The target y.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns></returns>
        protected static bool TestColor(string ColorName, double backlight, XYZ_xy measured, double target_x, double target_y, double tolerance)
        {
            bool retVal = true;
            double limit = tolerance;

            // Tolerance is a straight-line distance in xy. Example: measured (0.640, 0.330)
            // against target (0.643, 0.334) gives 0.005.
            double delta = Formulas.LineDistance(new PointD(measured.x, measured.y), new PointD(target_x, target_y));
            if (delta > limit)
            {
                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format(ColorName + " out of spec at backlight "
                        + backlight + ". " + delta.ToString("0.0000") + " from Target."));

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format(
                        "Expected {0}, {1}",
                        target_x.ToString("0.0000"),
                        target_y.ToString("0.0000"))); //output message to debug string

                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    string.Format(
                        "Measured {0}, {1}",
                        measured.x.ToString("0.0000"),
                        measured.y.ToString("0.0000"))); //output message to debug string


                retVal = false;
            }
            return retVal;

        }


        /// <summary>
        /// Validates the data.
        /// </summary>
        /// <returns></returns>
        protected virtual bool ValidateData()
        {
            // A non-monotonic result is logged here, but it also fails the result in both return
            // paths below.
            if (!this.isMonotonicRamps)
            {
                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    "***Failure*** profile data does not appear to monotonic."); //output message to debug string
            }

            if (!this.bIsAMS)
            {
                // The per-level messages appear only for levels that were actually recorded, so
                // unreached levels are not reported.
                if (!this.minGamut && this.BacklightLevels.Count >= 1)
                {
                    AppLogger.WriteDebugMessage(
                        UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                        string.Format("***Failure*** gamut does not appear to match at backlight {0}.", BacklightLevels[0])); //output message to debug string
                }
                if (!this.firstThridGamut && this.BacklightLevels.Count >= 2)
                {
                    AppLogger.WriteDebugMessage(
                        UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                        string.Format("***Failure*** gamut does not appear to match at backlight {0}.", BacklightLevels[1])); //output message to debug string
                }

                if (!this.secondThirdGamut && this.BacklightLevels.Count >= 3)
                {
                    AppLogger.WriteDebugMessage(
                        UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                        string.Format("***Failure*** gamut does not appear to match at backlight {0}.", BacklightLevels[2])); //output message to debug string
                }

                if (!this.maxGamut)
                {
                    AppLogger.WriteDebugMessage(
                        UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                        "***Failure*** gamut does not appear to match at backlight 100."); //output message to debug string
                }
            }


            // The AMS sensor path passes on monotonic ramps alone; the gamut flags are only used
            // for the other sensor.
            if (this.bIsAMS)
            {
                if (this.isMonotonicRamps)
                {
                    AppLogger.WriteDebugMessage(
                        UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                        "Calibration Completed Successfully."); //output message to debug string

                    return true;
                }

                return false;
            }

            // The non-AMS path needs monotonic ramps and a gamut match at all four backlight
            // levels.
            if (this.isMonotonicRamps && this.minGamut && this.firstThridGamut && this.secondThirdGamut && this.maxGamut)
            {
                AppLogger.WriteDebugMessage(
                    UI_IO_DebugDevice.Calibration, //can be changed, but should identify the source
                    "Calibration Completed Successfully."); //output message to debug string

                return true;
            }

            return false;
        }


        /// <summary>
        /// Gets the cal ams points.
        /// </summary>
        /// <returns></returns>
        public int[] GetCalAMSPoints()
        {
            // Returns the array itself rather than a copy; it is null until InitAMSLevels has run.
            return this.calAMSPoints;
        }

    }
}
