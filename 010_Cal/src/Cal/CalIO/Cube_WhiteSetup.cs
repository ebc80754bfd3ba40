/*
 * Runs a staged calibration that brings the display's full-level white and six full-level colours
 * to their targets through batches of per-node LUT commands. CurrentReadPositions lists the
 * patches still needed. UpdateLut lets each unfinished command adjust its LUT node, and
 * SetMeasuredState passes the new readings back to the commands. When every command in the current
 * batch reports completion, PopCurrentQueueItem picks the next step from currentStep and a fresh
 * white reading, then builds the next batch and raises SwitchingPoints. FindWhiteMax turns the
 * weakest colour's shortfall into a lowered white target, which a limited-white pass applies
 * before a final gamut pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;
using QLOC = CalAppPlatform.Localizer;

namespace Cal.CalIO
{
    /// <summary>
    /// This class provides the logic algorithms for executing the White setup phase of calibration.
    /// The white setup phase first tries to hit the max white from the display.  Next, it sets all the gamut colors up to max
    /// This consists of White > Gamut > White
    /// White - Clippings RGB to 100%
    ///       - Measure White
    ///       - Check against user input for desired luminance
    /// Gamut - Read and adjust function from 0% -> 100%
    /// White - Calculate Rmax, Gmax, Bmax and find the min color
    ///       - Set white to a level to align best to the min dominate color
    /// </summary>
    internal class Cube_WhiteSetup : ICubeChildCommand, IComposableCalibrationCommand
    {
        /// <summary>
        /// Last active index in the cube's luminance ramps; every white and gamut patch this class
        /// reads or adjusts uses this code value on its lit channels.
        /// </summary>
        private readonly ushort MaxBit;
        private readonly bool is8Bit, isVideoLevels;
        private readonly IGammaFormula gammaForumula;
        private readonly Queue<ushort> CommandOrder = new Queue<ushort>();
        private SetLimitedWhiteCube FirstLimiedCommand;
        /// <summary>
        /// bit_0_Perc is the code value for 0 percent under the current bit depth and video or full
        /// levels, used for unlit channels; bit_read_WhiteLevel is the all-channel level read
        /// during white-point steps.
        /// </summary>
        private ushort bit_0_Perc, bit_100_Perc, bit_Max, bit_read_WhiteLevel;
        private CalDisplay Display;
        private IOptions OptionInfo;
        private CubeDataSet CubeData;
        public bool ReadsWhite { get; private set; }
        public bool ReadsBlack { get; private set; }
        /// <summary>
        /// Batch of node commands for the current step; a step ends only when every entry reports
        /// Completed, and the finished batch can remain here after Completed is set.
        /// </summary>
        public ICubeNodeCommand[] currentCommands;
        /// <summary>
        /// Steps usually advance in declared order, but DoWhitePoint can repeat itself and
        /// GamutFirstPass can jump straight to FinalGamut.
        /// </summary>
        enum WhiteSetupStep
        {
            Unset = 0, DoWhitePoint, GamutFirstPass, FinalWhitePoint, FinalGamut
        }
        readonly AutoCalLog Log;
        WhiteSetupStep currentStep = WhiteSetupStep.Unset;
        /// <summary>
        /// Starts true and afterwards is only ANDed with batch results, so a single failed command
        /// keeps it false for the rest of the run.
        /// </summary>
        public bool _CompletedSuccessfully = true;
        /// <summary>
        /// Colour whose channel ratio came out lowest in FindWhiteMax; it names the limiting colour
        /// in the FinalWhitePoint status text.
        /// </summary>
        GamutColor weakestChanel = GamutColor.White;
        /// <summary>
        /// Luminance target for the limited-white passes; FindWhiteMax sets it to 1 when no colour
        /// limits white.
        /// </summary>
        double targetY;
        CubeLUT_Control CubeSourceControls;
        CalGamut NativeGamut;
        CubeCalibrationParameters CalibrationParameters;
        /// <summary>
        /// Counts SetMeasuredState calls since the current batch started; PopCurrentQueueItem
        /// resets it to zero.
        /// </summary>
        private int currentCommandLoop;

        internal Cube_WhiteSetup(CubeCalibrationParameters parameters, CalGamut nativeGamut, AutoCalLog log)
        {
            CalibrationParameters = parameters;
            this.Display = CalibrationParameters.Display;
            this.CubeData = CalibrationParameters.CubeData;
            this.OptionInfo = CalibrationParameters.OptionInfo;
            this.Completed = false;
            this.Log = log;
            CubeSourceControls = CalibrationParameters.CubeControls;
            this.NativeGamut = nativeGamut;
            gammaForumula = OptionInfo.GammaController;
            is8Bit = OptionInfo.Is8Bit;
            isVideoLevels = OptionInfo.IsVideoLevels;

            bit_0_Perc = (ushort)Utility.GetBitFromPercent(0, is8Bit, isVideoLevels);
            bit_100_Perc = (ushort)Utility.GetBitFromPercent(100, is8Bit, isVideoLevels);
            bit_Max = is8Bit ? (ushort)255 : (ushort)1023;

            var calibratingPoints = parameters.CubeData.LuminanceRamps;
            MaxBit = calibratingPoints.GetActiveBitIndexesAsShorts().Last();
            // Takes the largest active ramp index; an empty set of active indexes makes both Max
            // here and Last above throw.
            bit_read_WhiteLevel = GetBestWhiteVal(calibratingPoints);
            ReadsWhite = true;
            // Moves from Unset to DoWhitePoint so a first batch exists before positions or status
            // are requested, and SwitchingPoints marks that batch as new.
            PopCurrentQueueItem();
            SwitchingPoints = true;
        }

        private static ushort GetBestWhiteVal(BitArray calibratingPoints)
        {
            return calibratingPoints.GetActiveBitIndexesAsShorts().Max();
        }

        /// <summary>
        /// Closes the finished batch and builds the next one from currentStep, re-fetching the
        /// white patch at MaxBit so each decision uses the latest reading.
        /// </summary>
        private void PopCurrentQueueItem()
        {
            // Skipped on the constructor's call, when no batch exists yet.
            if (currentCommands != null && currentCommands.Length > 0)
            {
                _CompletedSuccessfully = currentCommands.All(command => command.CompletedSuccessfully) && CompletedSuccessfully;
            }

            MeasureDataPoint White = CubeData.GetSingleMeasureByColorspace(Colorspace.EncodeRGB_Index(MaxBit, MaxBit, MaxBit));

            switch (currentStep)
            {
                case WhiteSetupStep.Unset:
                    currentStep = WhiteSetupStep.DoWhitePoint;
                    currentCommands = new ICubeNodeCommand[]
                    {
                         new SetReferenceWhiteBalanceCube(White, Display.AutoCalPoints.LutInfo, OptionInfo, CubeSourceControls, 0, CalibrationParameters.DeltaE_Formula, Log)
                    };
                    Utility.ForEach(currentCommands, (command) => command.PointLog.CommandStageName = "Max White Calibration");
                    break;
                case WhiteSetupStep.DoWhitePoint:
                    bool isWhiteSet = false;
                    // With UseMeasuredWhite, white is never treated as over target, so the flow
                    // goes straight to the gamut pass. Otherwise white needs limiting once 99
                    // percent of its Y reaches the target: Y 120 against target 100 gives 118.8,
                    // so a limiting pass follows.
                    if (!OptionInfo.UseMeasuredWhite)
                       isWhiteSet = White.Y * .99 >= OptionInfo.WhiteLevelTarget;

                    if (!isWhiteSet)
                    {
                        // All six primaries and secondaries are driven toward their targets at
                        // MaxBit.
                        currentStep = WhiteSetupStep.GamutFirstPass;
                        currentCommands = new ICubeNodeCommand[]
                        {
                            GetCubeCommand(GamutColor.Red, MaxBit), GetCubeCommand(GamutColor.Green, MaxBit), GetCubeCommand(GamutColor.Blue, MaxBit),
                            GetCubeCommand(GamutColor.Cyan, MaxBit), GetCubeCommand(GamutColor.Magenta, MaxBit), GetCubeCommand(GamutColor.Yellow, MaxBit)
                        };
                        Utility.ForEach(currentCommands, (command) => command.PointLog.CommandStageName = "Max Gamut Calibration");
                    }
                    else
                    {
                        // currentStep stays DoWhitePoint, so after the limiting command finishes
                        // this check runs again on the new reading and moves on only when 99
                        // percent of Y falls below the target.
                        targetY = OptionInfo.WhiteLevelTarget;
                        FirstLimiedCommand = new SetLimitedWhiteCube(White, Display.AutoCalPoints.LutInfo, targetY, OptionInfo, CubeSourceControls, 0, CalibrationParameters.DeltaE_Formula, Log);

                        currentCommands = new ICubeNodeCommand[]
                        {
                             FirstLimiedCommand
                        };
                    }
                    break;
                case WhiteSetupStep.GamutFirstPass:
                    currentStep = WhiteSetupStep.FinalWhitePoint;
                    targetY = FindWhiteMax();

                    // Ends the run without a white limit when FindWhiteMax returns its marker 1,
                    // when measured white is not in use, or when luminance adjustment is off; the
                    // finished gamut batch stays in currentCommands.
                    if (targetY == 1 || !OptionInfo.UseMeasuredWhite || !CalibrationParameters.AdjustWhiteLuminance)
                    {
                        currentStep = WhiteSetupStep.FinalGamut;
                        Completed = true;
                    }
                    else
                    {
                        // Lowers white toward targetY using the greyscale threshold GsDE_Threshold
                        // rather than the cube threshold used by the gamut commands.
                        currentCommands = new ICubeNodeCommand[]
                        {
                            new SetLimitedWhiteCube(White, Display.AutoCalPoints.LutInfo, targetY, OptionInfo, CubeSourceControls, CalibrationParameters.GsDE_Threshold, CalibrationParameters.DeltaE_Formula, Log)
                        };
                        Utility.ForEach(currentCommands, (command) => command.PointLog.CommandStageName = string.Format("LimitMaxY, Target {0} Calibration", targetY.ToString("0.###")));
                    }

                    break;
                case WhiteSetupStep.FinalWhitePoint:
                    currentStep = WhiteSetupStep.FinalGamut;

                    // With white lowered, the six colours are adjusted again against the reduced
                    // white.
                    currentCommands = new ICubeNodeCommand[]
                    {
                         GetCubeCommand(GamutColor.Red, MaxBit),     GetCubeCommand(GamutColor.Green, MaxBit), GetCubeCommand(GamutColor.Blue, MaxBit),
                         GetCubeCommand(GamutColor.Cyan, MaxBit), GetCubeCommand(GamutColor.Magenta, MaxBit),      GetCubeCommand(GamutColor.Yellow, MaxBit)
                    };
                    Utility.ForEach(currentCommands, (command) => command.PointLog.CommandStageName = string.Format("Max Gamut Limited, Target {0} Calibration", targetY.ToString("0.###")));
                    break;
                case WhiteSetupStep.FinalGamut:
                    // Reached when the final batch is done; targetY is recomputed from the final
                    // readings.
                    Completed = true;
                    targetY = FindWhiteMax();
                    break;
                default:
                    break;
            }

            currentCommandLoop = 0;
        }

        /// <summary>
        /// Estimates how bright white can stay while every colour still reaches its target. Each of
        /// the six colours yields its lowest measured-to-target linear ratio. The overall minimum
        /// picks weakestChanel and is scaled by CubeLuminanceHeadRoomLimit. Example: white Y 200,
        /// worst ratio 0.9 and headroom 1.0 give 180. A scaled ratio above 0.99 returns the marker
        /// 1 instead, which PopCurrentQueueItem reads as no limit needed.
        /// </summary>
        public double FindWhiteMax()
        {
            double MaxWhite_Y = GetDataPointFromLevelAndColor(GamutColor.White, MaxBit).Y;
            var ChannelPercents = new List<double>
            {
                GetDominateChannelPercentage(GamutColor.Red, MaxBit),   GetDominateChannelPercentage(GamutColor.Green, MaxBit),   GetDominateChannelPercentage(GamutColor.Blue, MaxBit),
                GetDominateChannelPercentage(GamutColor.Cyan, MaxBit),  GetDominateChannelPercentage(GamutColor.Magenta, MaxBit), GetDominateChannelPercentage(GamutColor.Yellow, MaxBit),
            };

            var minPercent = ChannelPercents.Min();
            // Converts the list position of the smallest ratio, plus one, to GamutColor; on a tie
            // the first colour in the list wins.
            weakestChanel = (GamutColor)ChannelPercents.IndexOf(minPercent) + 1;
            double headRoom = Options.UI_Options.CubeLuminanceHeadRoomLimit;
            minPercent *= headRoom;

            if (Math.Abs(minPercent) > .99)
            {
                return 1; // Don't favor any color, so give them the max at white bit
            }
            else
            {
                var weightedWhiteY = MaxWhite_Y * minPercent;

                return weightedWhiteY;
            }
        }

        /// <summary>
        /// True when no current command is still uninitialized; an empty batch also counts as
        /// initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return !currentCommands.Any(command => !command.IsInitialized);
            }
        }

        public bool Completed { get; private set; }

        SetGamutRGB_Cube GetCubeCommand(GamutColor color, ushort level)
        {
            return new SetGamutRGB_Cube(GetDataPointFromLevelAndColor(color, level), color, Display.AutoCalPoints.LutInfo, OptionInfo, CubeSourceControls, NativeGamut, CalibrationParameters.CubeDE_Threshold, CalibrationParameters.DeltaE_Formula, Log);
        }

        /// <summary>
        /// Returns the lowest measured-to-target linear ratio over the channels lit for this
        /// colour; for example, yellow checks red and green. A channel counts only while its LUT
        /// node still holds its default value. Adjusted channels, unlit channels and colours
        /// outside the six stay at 1, so an already-corrected colour does not limit white.
        /// </summary>
        double GetDominateChannelPercentage(GamutColor color, ushort level)
        {
            MeasureDataPoint target = GetDataPointFromLevelAndColor(color, level);
            CubeLUT_Point node = GetCubeNodeFromLevelAndColor(color, level);

            double redP = 1, greenP = 1, blueP = 1;

            switch (color)
            {
                case GamutColor.Red:
                    if (IsNodeDefault(level, node.Red, is8Bit))
                        redP = target.Linear_Red / target.Target_Linear_Red;
                    break;
                case GamutColor.Green:
                    if (IsNodeDefault(level, node.Green, is8Bit))
                        greenP = target.Linear_Green / target.Target_Linear_Green;
                    break;
                case GamutColor.Blue:
                    if (IsNodeDefault(level, node.Blue, is8Bit))
                        blueP = target.Linear_Blue / target.Target_Linear_Blue;
                    break;
                case GamutColor.Cyan:
                    if (IsNodeDefault(level, node.Green, is8Bit))
                        greenP = target.Linear_Green / target.Target_Linear_Green;
                    if (IsNodeDefault(level, node.Blue, is8Bit))
                        blueP = target.Linear_Blue / target.Target_Linear_Blue;
                    break;
                case GamutColor.Magenta:
                    if (IsNodeDefault(level, node.Red, is8Bit))
                        redP = target.Linear_Red / target.Target_Linear_Red;
                    if (IsNodeDefault(level, node.Blue, is8Bit))
                        blueP = target.Linear_Blue / target.Target_Linear_Blue;
                    break;
                case GamutColor.Yellow:
                    if (IsNodeDefault(level, node.Red, is8Bit))
                        redP = target.Linear_Red / target.Target_Linear_Red;
                    if (IsNodeDefault(level, node.Green, is8Bit))
                        greenP = target.Linear_Green / target.Target_Linear_Green;
                    break;
            }

            var minP = Math.Min(redP, Math.Min(greenP, blueP));
            return minP;
        }

        /// <summary>
        /// Builds the measurement key with lit channels at level and the others at bit_0_Perc,
        /// packed with CubeCollection.PackTo32Bit; LUT nodes below are addressed through
        /// Colorspace.EncodeRGB_Index instead.
        /// </summary>
        MeasureDataPoint GetDataPointFromLevelAndColor(GamutColor color, ushort level)
        {
            int red, green, blue;
            AppUtility.GetRGB_Values(color, level, bit_0_Perc, out red, out green, out blue);
            Int32 CollectionID = CubeCollection.PackTo32Bit((ushort)red, (ushort)green, (ushort)blue);
            return CubeData.GetSingleMeasure(CollectionID);
        }

        CubeLUT_Point GetCubeNodeFromLevelAndColor(GamutColor color, ushort level)
        {
            int red, green, blue;
            AppUtility.GetRGB_Values(color, level, bit_0_Perc, out red, out green, out blue);
            var cudeIndex = Colorspace.EncodeRGB_Index((ushort)red, (ushort)green, (ushort)blue);
            return CubeSourceControls.GetBy8BitIndex(cudeIndex);
        }

        /// <summary>
        /// Converts the code value to a percent by dividing by 2.55 or 10.23, then compares it with
        /// the node value within 0.001. For example, level 255 in 8-bit or 1023 in 10-bit gives
        /// 100, so a node holding 100 is still default.
        /// </summary>
        bool IsNodeDefault(ushort level, double value, bool is8Bit)
        {
            double result = level / (is8Bit ? 2.55 : 10.23);
            double delta = Math.Abs(value - result);
            return delta < .001;
        }

        public void UpdateLut(CubeLUT_Control cubeLut)
        {
            Utility.ForEach(currentCommands, (command) => UpdateLut_FromCommand(cubeLut, command));
        }

        private void UpdateLut_FromCommand(CubeLUT_Control cubeLut, ICubeNodeCommand command)
        {
            var colorspaceIndex = command.ColorspaceIndex;
            var node = cubeLut.GetBy8BitIndex(colorspaceIndex);
            // Every command's node is flagged as manually set, including nodes of commands that
            // have already finished.
            node.IsManualSet = true;

            // Only unfinished commands change the node, starting from its current triplet and
            // applying the command's GetChange.
            if (!command.Completed)
            {
                double red = node.Red, green = node.Green, blue = node.Blue;
                var dataPoint = CubeData.GetSingleMeasure(command.CubeDatasetIndex);
                command.GetChange(ref red, ref green, ref blue);
                node.SetRGB_Triplet(red, green, blue);
            }
        }

        public string StatusMessage
        {
            get
            {
                return GetStatusMessage();
            }
        }

        /// <summary>
        /// Unset and any unlisted step yield an empty string.
        /// </summary>
        private string GetStatusMessage()
        {
            string result = "";
            switch (currentStep)
            {
                case WhiteSetupStep.DoWhitePoint:
                    result = QLOC.LOC("CUBE_WHITE_POINT");
                    break;
                case WhiteSetupStep.GamutFirstPass:
                    result = GetGamutMessage("CUBE_GAMUT_FIRST_PASS");
                    break;
                case WhiteSetupStep.FinalWhitePoint:
                    // The text combines targetY in the chosen luminance unit with the localized
                    // name of the weakest colour.
                    string number = GetTargetString(targetY, OptionInfo.UI_Options.LumaUnit);
                    string color = QLOC.LOC(weakestChanel.ToString());
                    result = string.Format(QLOC.LOC("CUBE_WHITE_LIMITER"), number, color);
                    break;
                case WhiteSetupStep.FinalGamut:
                    result = GetGamutMessage("CUBE_GAMUT_FINAL_PASS");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Lists the first letter of each unfinished gamut command's colour, so "R, B" appears when
        /// red and blue remain, and substitutes it for {0} in the localized text.
        /// </summary>
        private string GetGamutMessage(string GamutStepKey)
        {
            string[] colors = currentCommands.Where(command => !command.Completed)
                .Select(command => (command as SetGamutRGB_Cube).CommandColor.ToString().Substring(0, 1)).ToArray();
            string colorsInQue = string.Join(", ", colors);
            return QLOC.LOC(GamutStepKey).Replace("{0}", colorsInQue);
        }

        /// <summary>
        /// Formats to at most two decimals followed by the localized unit name; for LumaUnits.cdm
        /// the value first passes through Formulas.ftL.
        /// </summary>
        private static string GetTargetString(double Y, LumaUnits unit)
        {
            double number = Y;
            string type = QLOC.LOC(unit.ToString());
            if (unit == LumaUnits.cdm)
                number = Formulas.ftL(Y);

            return number.ToString("0.##") + " " + type;
        }

        public IOptionsForIO Options
        {
            get
            {
                return OptionInfo;
            }
        }

        public bool CompletedSuccessfully { get { return _CompletedSuccessfully; } }
        /// <summary>
        /// Gives the new readings only to unfinished commands and clears SwitchingPoints. Once
        /// every command in the batch is done, the next step's batch is built and SwitchingPoints
        /// is raised again, so it is true only right after a batch change.
        /// </summary>
        public void SetMeasuredState(CalDisplay display)
        {
            SwitchingPoints = false;
            Utility.ForEach(currentCommands.Where(command => !command.Completed), (command) => command.SetMeasuredState(display));

            currentCommandLoop++;
            if (currentCommands.All(command => command.Completed))
            {
                PopCurrentQueueItem();
                SwitchingPoints = true;
            }
        }

        public int[] CurrentReadPositions()
        {
            // Collects the dataset indexes of unfinished commands; during either white-point step
            // the all-channel patch at bit_read_WhiteLevel is added once if missing, so white is
            // read alongside the commands.
            List<int> uncompletedPos = currentCommands.Where(command => !command.Completed).Select(command => command.CubeDatasetIndex).ToList();
            if (currentStep == WhiteSetupStep.DoWhitePoint || currentStep == WhiteSetupStep.FinalWhitePoint)
            {
                int WhiteCubeIndex = CubeCollection.PackTo32Bit(bit_read_WhiteLevel, bit_read_WhiteLevel, bit_read_WhiteLevel);
                if (!uncompletedPos.Contains(WhiteCubeIndex))
                    uncompletedPos.Add(WhiteCubeIndex);
            }

            return uncompletedPos.ToArray();
        }

        /// <summary>
        /// True from the moment a new batch is built until the next SetMeasuredState call.
        /// </summary>
        public bool SwitchingPoints { get; private set; }
    }
}
