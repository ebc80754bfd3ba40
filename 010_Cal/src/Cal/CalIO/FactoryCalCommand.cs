/*
 * Runs a factory display check as a series of luminance-control settings and patch reads. The
 * display is reset, then driven to its top luminance level to confirm peak Y. It is then stepped
 * to the lowest, one-third and two-thirds levels to read white, red, green and blue, and finally
 * back to the top to read every active ramp step. Each round, GetCurrentIOCommand issues the reset
 * or a control setting, CurrentReadPositions supplies the packed cube positions to measure, and
 * SetMeasuredState takes the results from CubeData, checks them, and moves currentStep, lumRange
 * and the read positions on. Primaries are compared with FactoryTargets chromaticities and ramps
 * are checked for rising luminance, and ValidateData combines all flags into CompletedSuccessfully
 * when the run ends.
 */
using CalAppPlatform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Cal.CalIO
{
    /// <summary>
    /// Phases in the order SetMeasuredState moves through them by adding one to the value; Output
    /// has no case there, so measurements that arrive after the ramps are read change nothing.
    /// </summary>
    public enum FactoryCalStep
    {
        VerifyMaxBright,
        MinLuminance,
        OneThirdLuminance,
        TwoThirdLuminance,
        ReadRamps,
        Output,
    }


    /// <summary>
    /// SetMeasuredState consumes readings for the positions set in the previous round. A round is
    /// therefore: GetCurrentIOCommand sets the control, the positions from CurrentReadPositions are
    /// measured into CubeData, and then SetMeasuredState reads them back.
    /// </summary>
    public class FactoryCalCommand: DisplayCommand, IFixedReadCommand
    {
        protected CalDisplay display;
        protected readonly CubeDataSet CubeData;
        private CubeCalibrationParameters CalibrationParameters;
        private IOptions OptionInfo;
        /// <summary>
        /// Starts at VerifyMaxBright and only moves forward, one value per SetMeasuredState call
        /// that passes its guards.
        /// </summary>
        private FactoryCalStep currentStep;
        protected bool AllComplete { get; private set; }
        public string ProfilePath { get; private set; }

        /// <summary>
        /// Fraction of the control's usable range handed to GetLumVal on the next control command:
        /// 1.0 for the peak check, then 0, 1/3 and 2/3, then 1.0 again for the ramp reads.
        /// </summary>
        private double lumRange;
        /// <summary>
        /// Null when the display has nothing under its LuminanceControl key or that control is not
        /// a RangedDisplayControl; GetCurrentIOCommand then ends the run on its first call after
        /// the reset.
        /// </summary>
        private RangedDisplayControl luminanceControl;
        public int ReadsRemaing { get; set; }
        private FactoryTargets factoryTargets;

        /// <summary>
        /// Packed cube positions for full white and for the three primaries, each built from the
        /// highest and lowest active ramp indexes.
        /// </summary>
        int WIndex;
        int RIndex;
        int GIndex;
        int BIndex;

        ushort[] originalChromaRamp;
        /// <summary>
        /// Written through the out parameter of GetSortedCubeData during the ramp step; it stays
        /// false if the run ends before that step.
        /// </summary>
        public bool isMonotonicRamps;

        /// <summary>
        /// Each holds four readings in white, red, green, blue order, one set per backlight level.
        /// </summary>
        public XYZ_xy[] minReadings { get; private set; }
        public XYZ_xy[] oneThirdReadings { get; private set; }
        public XYZ_xy[] twoThirdReadings { get; private set; }
        public XYZ_xy[] RampReadings { get; private set; }
        /// <summary>
        /// Layout is the three four-reading sets followed by RampReadings, so its length is 12 plus
        /// the ramp count.
        /// </summary>
        public XYZ_xy[] AllReadings { get; private set; }
        /// <summary>
        /// Control values sent after the peak check passed: index 0 is the lowest level, 1 and 2
        /// are the third points, and 3 is the top level used for the ramps.
        /// </summary>
        public List<double> BacklightLevels { get; private set; }
        /// <summary>
        /// The gamut flags start false and become true only through a passing ValidateWRGB, so a
        /// run that stops early always validates as failed.
        /// </summary>
        public bool minGamut;
        public bool firstThridGamut;
        public bool secondThirdGamut;
        public bool maxGamut;
        bool needInitLevels = true;
        /// <summary>
        /// Positions for the current round; each setter runs Distinct so a position is never listed
        /// twice.
        /// </summary>
        private int[] _CurrentReadPositions = new int[0];
        /// <summary>
        /// True until the first GetCurrentIOCommand call returns the reset command;
        /// SetMeasuredState ignores measurements while it is set.
        /// </summary>
        private bool needsReset = true;

        /// <summary>
        /// Gates the recording of backlight levels in GetCurrentIOCommand, so nothing is added
        /// until the peak reading passes.
        /// </summary>
        public bool MinPeakMet { get; private set; }



        public FactoryCalCommand(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets) : base()
        {
            // FactoryTargets supplies every threshold used later, so a null value is rejected here
            // instead of failing mid-run.
            if (factoryTargets == null)
            {
                throw new ArgumentNullException(nameof(factoryTargets));
            }
            this.factoryTargets = factoryTargets;
            this.CalibrationParameters = legacyInfo;
            this.CubeData = CalibrationParameters.CubeData;
            this.OptionInfo = CalibrationParameters.OptionInfo;
            display = legacyInfo.Display;
            ReadsBlack = true;
            ReadsWhite = true;
            this.ProfilePath = profilePath;
            string LuminanceKey = display.LuminanceControl;
            // The luminance control is looked up by the key the display names; a missing key
            // leaves luminanceControl null.
            if (display.AvailableControls.ContainsKey(LuminanceKey))
            { 
                this.luminanceControl = display.AvailableControls[LuminanceKey] as RangedDisplayControl;
                if(this.luminanceControl != null)
                { 
                    var desc = new AutomatiableControlDescription();
                    desc.Min = this.luminanceControl.Min;
                    desc.Max = this.luminanceControl.Max;
                    desc.StepNative = this.luminanceControl.Increment;
                    desc.StepSize = this.luminanceControl.Increment;
                    desc.Default = this.luminanceControl.DefaultValue;
                }
            }


            BacklightLevels = new List<double>();
            currentStep = FactoryCalStep.VerifyMaxBright;

            // Only the white position is read first, and lumRange 1.0 makes the first control
            // command the top level.
            SetMaxRead();
            lumRange = 1.0;
            MinPeakMet = false;
            this.BlockingType = BlockingStatusTypes.ReadBasedMessage;
            // With 5 active ramp bits this is 3 + 9 + 16 + 1 = 29; the first four steps in
            // SetMeasuredState each subtract 4, and the ramp step sets it to 0.
            ReadsRemaing = 3 + 9 + ((CubeData.LuminanceRamps.CountActiveBits() - 1) * 4) + 1;
            this.StatusMessage = "{r} Reads remaining";

        }


        /// <summary>
        /// Takes the highest and lowest active ramp indexes. White is packed as max on all three
        /// channels, and each primary as max on its own channel with min on the other two, in the
        /// argument order PackTo32Bit receives.
        /// </summary>
        private void InitLevels()
        {
            if (needInitLevels)
            {
                lock (this)
                {
                    if (needInitLevels)
                    {
                        this.originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
                        ushort maxIndex = this.originalChromaRamp.Max();
                        ushort minIndex = this.originalChromaRamp.Min();

                        this.WIndex = CubeCollection.PackTo32Bit(maxIndex, maxIndex, maxIndex);
                        this.RIndex = CubeCollection.PackTo32Bit(maxIndex, minIndex, minIndex);
                        this.GIndex = CubeCollection.PackTo32Bit(minIndex, maxIndex, minIndex);
                        this.BIndex = CubeCollection.PackTo32Bit(minIndex, minIndex, maxIndex);
                    }
                }
            }
        }

        private void SetMaxRead()
        {
            InitLevels();
            List<int> currentReadPositions = new List<int>();
            currentReadPositions.Add(this.WIndex);

            this._CurrentReadPositions = currentReadPositions.Distinct().ToArray();
        }
        /// <summary>
        /// Reads white and the three primaries at the current backlight; Distinct reduces the four
        /// to one when only one ramp index is active, since max and min are then equal.
        /// </summary>
        private void SetMatrixRead()
        {
            InitLevels();
            List<int> currentReadPositions = new List<int>();
            currentReadPositions.Add(this.WIndex);
            currentReadPositions.Add(this.RIndex);
            currentReadPositions.Add(this.GIndex);
            currentReadPositions.Add(this.BIndex);

            this._CurrentReadPositions = currentReadPositions.Distinct().ToArray();
        }

        /// <summary>
        /// Builds the ramp round: for each active index, the grey patch plus each primary alone at
        /// that index. With indexes {0, 512, 1023} and black included, the four positions at 0 all
        /// pack as (0,0,0), giving 1 + 4 + 4 = 9 distinct positions; without black, 8.
        /// </summary>
        private void UpdateReadSteps()
        {
            this.originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            ushort maxIndex = this.originalChromaRamp.Max();
            ushort minIndex = this.originalChromaRamp.Min();

            // Entries equal to the lowest index are kept only when either black option is set.
            bool readBlack = OptionInfo.UseMeasuredBlack || OptionInfo.AdjustBlackToTarget;
            List<int> currentReadPositions = new List<int>();
            foreach (ushort value in this.originalChromaRamp)
            {
                if (readBlack || (value != minIndex))// don't read black a second time.
                {
                    currentReadPositions.Add(CubeCollection.PackTo32Bit(value, value, value));
                    currentReadPositions.Add(CubeCollection.PackTo32Bit(value, minIndex, minIndex));
                    currentReadPositions.Add(CubeCollection.PackTo32Bit(minIndex, value, minIndex));
                    currentReadPositions.Add(CubeCollection.PackTo32Bit(minIndex, minIndex, value));

                }
            }

            this._CurrentReadPositions = currentReadPositions.Distinct().ToArray();
            // Restores the read-based blocking type for the longer ramp round.
            this.BlockingType = BlockingStatusTypes.ReadBasedMessage;
        }

        /// <summary>
        /// Acts only after the reset has been issued and IsInitialized has been read since then.
        /// Each case reads the positions measured in the round that just ended, then sets lumRange
        /// and the positions for the next GetCurrentIOCommand call.
        /// </summary>
        public override void SetMeasuredState(CalDisplay display)
        {
            if ((this.needsReset == false))
            {
                if (this._IsInitialized)
                {
                    switch (this.currentStep)
                    {
                        case FactoryCalStep.VerifyMaxBright:
                            // A failing peak check sets AllComplete here, so the next
                            // GetCurrentIOCommand call finishes the run even though the step still
                            // advances.
                            VerifyMaxRead(this.CubeData.GetSingleMeasure(WIndex).XYZ_xy);
                            currentStep = (FactoryCalStep)(currentStep + 1);
                            this.lumRange = 0;
                            this.ReadsRemaing -= 4;
                            SetMatrixRead();
                            break;

                        case FactoryCalStep.MinLuminance:
                            this.minReadings = new XYZ_xy[] { this.CubeData.GetSingleMeasure(WIndex).XYZ_xy ,
                                                              this.CubeData.GetSingleMeasure(RIndex).XYZ_xy ,
                                                              this.CubeData.GetSingleMeasure(GIndex).XYZ_xy ,
                                                              this.CubeData.GetSingleMeasure(BIndex).XYZ_xy};
                            // BacklightLevels[0] is the lowest-level value that
                            // GetCurrentIOCommand added after the peak check passed.
                            minGamut = this.ValidateWRGB(minReadings, BacklightLevels[0]);
                            currentStep = (FactoryCalStep)(currentStep + 1);
                            this.lumRange = 1.0 / 3;
                            this.ReadsRemaing -= 4;
                            break;
                        case FactoryCalStep.OneThirdLuminance:
                            this.oneThirdReadings = new XYZ_xy[] { this.CubeData.GetSingleMeasure(WIndex).XYZ_xy ,
                                                                   this.CubeData.GetSingleMeasure(RIndex).XYZ_xy ,
                                                                   this.CubeData.GetSingleMeasure(GIndex).XYZ_xy ,
                                                                   this.CubeData.GetSingleMeasure(BIndex).XYZ_xy };
                            firstThridGamut = this.ValidateWRGB(oneThirdReadings, BacklightLevels[1]);
                            currentStep = (FactoryCalStep)(currentStep + 1);
                            this.lumRange = 2.0 / 3;
                            this.ReadsRemaing -= 4;
                            break;

                        case FactoryCalStep.TwoThirdLuminance:
                            this.twoThirdReadings = new XYZ_xy[]  { this.CubeData.GetSingleMeasure(WIndex).XYZ_xy ,
                                                                    this.CubeData.GetSingleMeasure(RIndex).XYZ_xy ,
                                                                    this.CubeData.GetSingleMeasure(GIndex).XYZ_xy ,
                                                                    this.CubeData.GetSingleMeasure(BIndex).XYZ_xy } ;
                            secondThirdGamut = this.ValidateWRGB(twoThirdReadings, BacklightLevels[2]);
                            currentStep = (FactoryCalStep)(currentStep + 1);
                            // Returns to the top level and switches from the four corner patches
                            // to every ramp step.
                            this.lumRange = 1.0;
                            this.ReadsRemaing -= 4;
                            UpdateReadSteps();
                            break;

                        case FactoryCalStep.ReadRamps:
                            
                            // Also sets maxGamut from the readings at the top ramp index.
                            this.RampReadings = this.GetSortedCubeData(this.CubeData, out this.isMonotonicRamps);
                            List<XYZ_xy> allReadings = new List<XYZ_xy>();
                            allReadings.AddRange(minReadings);
                            allReadings.AddRange(oneThirdReadings);
                            allReadings.AddRange(twoThirdReadings);
                            allReadings.AddRange(RampReadings);
                            this.AllReadings = allReadings.ToArray();

                            currentStep = (FactoryCalStep)(currentStep + 1);
                            this.AllComplete = true;
                            // Clearing the positions and setting AllComplete makes the next
                            // GetCurrentIOCommand call validate and finish the run.
                            this._CurrentReadPositions = new int[0];
                            ReadsRemaing = 0;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns black first, then for each later active index the grey, red, green and blue
        /// readings in that order, so n indexes give 1 + 4(n-1) entries. Each channel is compared
        /// with its previous step, starting from black.
        /// </summary>
        private XYZ_xy[] GetSortedCubeData(CubeDataSet cubeData, out bool isMonotonic)
        {
            isMonotonic = true;
            List<XYZ_xy> orderedColors = new List<XYZ_xy>();

            ushort[] sortedRamp = cubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            // The first and last active indexes are taken as black and full drive.
            ushort blackIndex = sortedRamp[0];
            ushort lumIndex = sortedRamp.Last();
            XYZ_xy blackColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(blackIndex, blackIndex, blackIndex)).XYZ_xy;
            XYZ_xy maxLumColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(lumIndex, lumIndex, lumIndex)).XYZ_xy;
            XYZ_xy maxLumSaturationRColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(lumIndex, blackIndex, blackIndex)).XYZ_xy;
            XYZ_xy maxLumSaturationGColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(blackIndex, lumIndex, blackIndex)).XYZ_xy;
            XYZ_xy maxLumSaturationBColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(blackIndex, blackIndex, lumIndex)).XYZ_xy;

            orderedColors.Add(blackColor);
            // Contrast check: with full white at Y 300 and a CR target of 1000, black must read
            // below 0.3.
            isMonotonic &= blackColor.Y < (maxLumColor.Y / this.factoryTargets.CR);
            if (!isMonotonic)
            {
                AppLogger.LogMessage(LoggingCategory.App, $"***Contrast ratio is low {blackColor.Y.ToString("0.0000")}, {maxLumColor.Y.ToString("0.0000")}");
            }
            XYZ_xy lastMonoColor = blackColor;
            XYZ_xy lastRColor = blackColor;
            XYZ_xy lastGColor = blackColor;
            XYZ_xy lastBColor = blackColor;
            // Here we verify that all points come in at ascending order.
            // This is critical because if every step is not done correctly when we produce a cube from 10 bit source
            // the guaranteed order of operations is not met and the result is unexpected colors.
            for (int i = 1; i < sortedRamp.Length; i++)
            {
                ushort ramp = sortedRamp[i];
                XYZ_xy currentMonoxColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(ramp, ramp, ramp)).XYZ_xy;
                XYZ_xy currentRxColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(ramp, blackIndex, blackIndex)).XYZ_xy;
                XYZ_xy currentGxColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(blackIndex, ramp, blackIndex)).XYZ_xy;
                XYZ_xy currentBxColor = cubeData.GetSingleMeasure(CubeCollection.PackTo32Bit(blackIndex, blackIndex, ramp)).XYZ_xy;

                orderedColors.Add(currentMonoxColor);
                orderedColors.Add(currentRxColor);
                orderedColors.Add(currentGxColor);
                orderedColors.Add(currentBxColor);


                // The check is placed before && so every channel is still tested and logged after
                // isMonotonic has gone false.
                isMonotonic = VerifyMonotonicPoints(GamutColor.White, ramp, maxLumColor, lastMonoColor, currentMonoxColor) && isMonotonic;
                isMonotonic = VerifyMonotonicPoints(GamutColor.Red, ramp, maxLumSaturationRColor, lastRColor, currentRxColor) && isMonotonic;
                isMonotonic = VerifyMonotonicPoints(GamutColor.Green, ramp, maxLumSaturationGColor, lastGColor, currentGxColor) && isMonotonic;
                isMonotonic = VerifyMonotonicPoints(GamutColor.Blue, ramp, maxLumSaturationBColor, lastBColor, currentBxColor) && isMonotonic;

                lastMonoColor = currentMonoxColor;
                lastRColor = currentRxColor;
                lastGColor = currentGxColor;
                lastBColor = currentBxColor;
            }

            // Uses the last step's readings and the last recorded backlight level, which is the
            // top control value.
            maxGamut = ValidateWRGB(new XYZ_xy[] { lastMonoColor, lastRColor, lastGColor, lastBColor }, this.BacklightLevels.Last());

            return orderedColors.ToArray();
        }   

        /// <summary>
        /// A failing Y rise always fails. When X, Y and Z all rise, the current chromaticity must
        /// also lie between the previous point and the full-drive point; white is excused from that
        /// range check.
        /// </summary>
        private static bool VerifyMonotonicPoints(GamutColor colorName, int level, XYZ_xy maxPoint, XYZ_xy lastPoint, XYZ_xy currentPoint)
        {
            bool result = true;
            // Only pairs where X, Y and Z all rise are checked further. Any other pair returns
            // true unless Y does not rise.
            if (!(lastPoint.Y < currentPoint.Y))
            {
                AppLogger.LogMessage(LoggingCategory.App, $"***{colorName.ToString()} {level.ToString()} not ascending, Y {lastPoint.Y.ToString("0.####")} -> {currentPoint.Y.ToString("0.####")}");
                result = false;
            }
            else if (lastPoint.X < currentPoint.X && lastPoint.Y < currentPoint.Y && lastPoint.Z < currentPoint.Z)  //  capture lowend errors, some measurements coming in below black.
            {
                // The range is ordered with Min and Max, so it works whichever way chromaticity
                // moves. For example, with a previous x of 0.60 and a full-drive x of 0.64, the
                // current x is tested against 0.60 to 0.64, with 0.005 passed to AlmostInRange.
                if (currentPoint.x.AlmostInRange(Math.Min(lastPoint.x, maxPoint.x), Math.Max(lastPoint.x, maxPoint.x), 0.005) &&
                    currentPoint.y.AlmostInRange(Math.Min(lastPoint.y, maxPoint.y), Math.Max(lastPoint.y, maxPoint.y), 0.005) &&
                    (lastPoint.Y < currentPoint.Y))
                {
                    return true;
                }
                else if (colorName == GamutColor.White && (lastPoint.Y < currentPoint.Y))
                {
                    return true;
                }

                AppLogger.LogMessage(LoggingCategory.App, $"***Last {colorName.ToString()} {level.ToString()} {lastPoint.X.ToString("0.##")}, {lastPoint.Y.ToString("0.##")}, {lastPoint.Z.ToString("0.##")}");
                AppLogger.LogMessage(LoggingCategory.App, $"***Current {colorName.ToString()} {level.ToString()} {currentPoint.X.ToString("0.##")}, {currentPoint.Y.ToString("0.##")}, {currentPoint.Z.ToString("0.##")}");
                AppLogger.LogMessage(LoggingCategory.App, $"***Not in range, val {currentPoint.x.ToString("0.0000")}, {Math.Min(lastPoint.x, maxPoint.x).ToString("0.0000")}->{Math.Max(lastPoint.x, maxPoint.x).ToString("0.0000")}");
                AppLogger.LogMessage(LoggingCategory.App, $"***Not in range, val {currentPoint.y.ToString("0.0000")}, {Math.Min(lastPoint.y, maxPoint.y).ToString("0.0000")}->{Math.Max(lastPoint.y, maxPoint.y).ToString("0.0000")}");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The lowest level is a fifth of the way up the range, not the control minimum. With min
        /// 0, max 100 and step 1: low1stStep is 20 and range is 80, so percent 0, 1/3, 2/3 and 1
        /// give 20, 47, 73 and 100.
        /// </summary>
        private int GetLumVal(double percent, double min, double max, double step)
        {
            double low1stStep;
            low1stStep = ((Math.Round((max - min) / 5 / step) * step)) + min;

            double range = max - low1stStep;
            return (int)((Math.Round((percent * range) / step) * step) + low1stStep);
        }
        public override DisplayCommandTypes DisplayCommandType //For display window colors
        {
            get
            {
                return DisplayCommandTypes.FullCubeCal;
            }
        }
        internal override RunType RunType
        {
            get
            {
                return CalIO.RunType.Cube;
            }
        }

        private bool WrittenFinalLUT = false;
        public bool _CompletedSuccessfully = false;
        /// <summary>
        /// Returns nothing until the first control command has been issued, so the reset round
        /// takes no reads.
        /// </summary>
        internal override int[] CurrentReadPositions()
        {
            if (brightnessIsSet)
            {
                return _CurrentReadPositions;
            }
            return new int[0];
        }
        bool brightnessIsSet;
        private bool _IsInitialized;
        /// <summary>
        /// Returns true in every case; reading it after the reset has been issued also sets
        /// _IsInitialized, which SetMeasuredState requires.
        /// </summary>
        internal override bool IsInitialized
        {
            get
            {
                if (!this.needsReset)
                {
                    if (!this._IsInitialized)
                    {
                        this._IsInitialized = true;
                    }
                    return this._IsInitialized;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Both branches report WrittenFinalLUT. It is set either when GetCurrentIOCommand ends the
        /// run or when the peak check fails.
        /// </summary>
        public override bool Completed
        {
            get
            {
                if (WrittenFinalLUT)
                {
                    return true;
                }
                return this.WrittenFinalLUT;
            }
        }

        public override bool CompletedSuccessfully
        {
            get { return this._CompletedSuccessfully; }
        }

        /// <summary>
        /// The first call always returns the reset. Later calls either finish the run or set the
        /// luminance control to the level lumRange selects.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            if (needsReset)
            {
                needsReset = false;
                return new Reset_Full_Command();
            }
            // Runs once the ramps are read, after a failed peak check, or when the display has no
            // ranged luminance control to step. In the last two cases ValidateData returns false
            // because the ramp and gamut flags were never set.
            if (AllComplete || luminanceControl == null)
            {
                WrittenFinalLUT = true;
                this._CompletedSuccessfully = this.ValidateData();
                return new NoOperationCommand();
            }
            // Setting brightnessIsSet lets CurrentReadPositions return the positions from now on.
            brightnessIsSet = true;
            needsReset = false;
            // The display exposes a RangedDisplayControl under its LuminanceControl key here.
            double min = luminanceControl.Min;
            double max = luminanceControl.Max;
            double step = luminanceControl.Increment;
            int lum = GetLumVal(this.lumRange, min, max, step);
            // Values are recorded only once MinPeakMet is true, so the first top-level setting
            // used for the peak check is left out, and Contains keeps a repeated value out.
            if (!BacklightLevels.Contains(lum) && MinPeakMet)
            {
                BacklightLevels.Add(lum);
            }
            return new SetStandardControlCommand(luminanceControl.Key, lum, true, 3000);
        }

        /// <summary>
        /// A peak Y below MaxY marks the run finished and unsuccessful at once; otherwise
        /// MinPeakMet lets backlight levels be recorded.
        /// </summary>
        private void VerifyMaxRead(XYZ_xy maxRead)
        {
            if (maxRead.Y < this.factoryTargets.MaxY)
            {
                AllComplete = true;
                WrittenFinalLUT = true;
                _CompletedSuccessfully = false;
                MinPeakMet = false;

                AppLogger.LogMessage(LoggingCategory.App, $"***Failure*** Display peak luminance is {maxRead.Y.ToString("0.#")} is below the minimum spec of {this.factoryTargets.MaxY.ToString("0")}");
            }
            else
            {
                MinPeakMet = true;
            }
        }

        /// <summary>
        /// Throws unless exactly four readings are passed. Only indexes 1 to 3 are tested, and each
        /// TestColor call comes before &amp;&amp; so all three are checked and logged.
        /// </summary>
        private bool ValidateWRGB(XYZ_xy[] wrgb, double backlightLevel)
        {
            bool result = true;
            if (wrgb.Length != 4) { throw new Exception("wrgb must be 4 elements long."); }



            result = TestColor("Red", backlightLevel, wrgb[1], factoryTargets.Red_x, factoryTargets.Red_y, factoryTargets.xy_Tolerences) && result;
            result = TestColor("Green", backlightLevel, wrgb[2], factoryTargets.Green_x, factoryTargets.Green_y, factoryTargets.xy_Tolerences) && result;
            result = TestColor("Blue", backlightLevel, wrgb[3], factoryTargets.Blue_x, factoryTargets.Blue_y, factoryTargets.xy_Tolerences) && result;

            return result;
        }
        /// <summary>
        /// Fails only when the distance Formulas.LineDistance reports between the measured and
        /// target xy exceeds the tolerance; a distance equal to the tolerance passes.
        /// </summary>
        private static bool TestColor(string ColorName, double backlight, XYZ_xy measured, double target_x, double target_y, double tolerance)
        {
            double difference = Formulas.LineDistance(new PointD(measured.x, measured.y), new PointD(target_x, target_y));
            if(difference > tolerance)
            {
                AppLogger.LogMessage(LoggingCategory.App, $"{ColorName} out of spec at backlight {backlight.ToString()}. {difference.ToString("0.0000")} from Target.");
                AppLogger.LogMessage(LoggingCategory.App, $"Expected {target_x.ToString("0.0000")}, {target_y.ToString("0.0000")}");
                AppLogger.LogMessage(LoggingCategory.App, $"Measured {measured.x.ToString("0.0000")}, {measured.y.ToString("0.0000")}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs each failing check and returns true only when the ramps rose and all four gamut
        /// checks passed.
        /// </summary>
        private bool ValidateData()
        {
            if (!isMonotonicRamps)
            {
                AppLogger.LogMessage(LoggingCategory.App, "***Failure*** profile data does not appear to monotonic.");
            }

            // A level's message is written only if that level was recorded, but the final test
            // still requires every flag, so a run stopped by the peak check returns false.
            if (!minGamut && BacklightLevels.Count >= 1)
            {
                AppLogger.LogMessage(LoggingCategory.App, $"***Failure*** gamut does not appear to match at backlight {BacklightLevels[0]}.");
            }

            if (!firstThridGamut && BacklightLevels.Count >= 2)
            {
                AppLogger.LogMessage(LoggingCategory.App, $"***Failure*** gamut does not appear to match at backlight {BacklightLevels[1]}.");

            }

            if (!secondThirdGamut && BacklightLevels.Count >= 3)
            {
                AppLogger.LogMessage(LoggingCategory.App, $"***Failure*** gamut does not appear to match at backlight {BacklightLevels[2]}.");

            }

            if (!maxGamut)
            {
                AppLogger.LogMessage(LoggingCategory.App, $"***Failure*** gamut does not appear to match at backlight 100.");

            }


            if (isMonotonicRamps && minGamut && firstThridGamut && secondThirdGamut && maxGamut)
            {
                AppLogger.LogMessage(LoggingCategory.App, "Calibration Completed Successfully.");
                return true;
            }

            return false;
        }
    }
}
