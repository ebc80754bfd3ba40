/*
 * Calibrates a cube LUT along luminance ramps of white and the six primary and secondary colors,
 * one ramp level at a time. The constructor turns the ramp mask into levels and orders them with
 * OrderCalibrateCommands. CreateAllCommands then builds, for each level, one grayscale node plus a
 * gamut node for each color that has a measurement. IsInitialized loads the first batch of nodes.
 * After that, each SetMeasuredState passes the new reading to the unfinished nodes of the current
 * batch, and UpdateLut writes their next RGB values into the LUT. Once every node of a batch is
 * done, the next level is dequeued. Completed turns true when the queue runs dry, and
 * CompletedSuccessfully stays false once any finished batch held a failed node.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;
using Cal.CalIO.ColorSpace;

namespace Cal.CalIO
{
    internal class Cube_WRGBCMY_Ramps_Cal : ICubeChildCommand, IComposableCalibrationCommand
    {
        /// <summary>
        /// The class never sets this true, and the highest active level is dropped from the
        /// calibration order.
        /// </summary>
        public bool ReadsWhite { get; private set; }

        /// <summary>
        /// Set true only when OrderCalibrateCommands queues the 0% level for automatic black
        /// adjustment.
        /// </summary>
        public bool ReadsBlack { get; private set; }

        private CalDisplay Display = null;

        /// <summary>
        /// Nodes of the ramp level being calibrated now. Empty until IsInitialized loads the first
        /// batch; after the last batch it keeps the finished nodes.
        /// </summary>
        private ICubeNodeCommand[] AllCurrentCommands = new ICubeNodeCommand[0];

        /// <summary>
        /// Ramp levels still waiting, in the order built by OrderCalibrateCommands; each dequeue
        /// yields one batch.
        /// </summary>
        private Queue<ushort> CommandOrder = new Queue<ushort>();

        /// <summary>
        /// Every node for every queued level, built once up front. Batches are picked from here by
        /// cube index, and StatusMessage counts over it.
        /// </summary>
        private List<ICubeNodeCommand> AllCommands = new List<ICubeNodeCommand>();

        private IOptionsForIO OptionInfo = null;

        private CubeDataSet CubeData = null;

        /// <summary>
        /// These and the next four fields are code values for 0, 25, 50, 75 and 100 percent under
        /// the chosen bit depth and range. They are used to order levels and to single out the
        /// black and top-level cases.
        /// </summary>
        private readonly int bit_0_perc;

        private readonly int bit_100_perc;

        private readonly int bit_50_perc;

        private readonly int bit_25_perc;

        private readonly int bit_75_perc;

        private bool is8Bit;

        private bool isVideoLevels;

        private readonly IGammaFormula gammaForumula;

        /// <summary>
        /// List of ramp levels to calibrate
        /// </summary>
        private ushort[] ActivePoints;

        private readonly AutoCalLog Log;

        private CubeLUT_Control CubeSourceControls = null;

        private readonly double CubeDE_Threshold;

        private readonly double GrayscaleDE_Threshold;

        private readonly DeltaEFormulas DeltaE_Formula;

        private CalGamut NativeGamut = null;

        /// <summary>
        /// Counts measurement passes for the current batch; reset to zero whenever a new batch is
        /// loaded.
        /// </summary>
        private int currentCommandLoop = 0;

        /// <summary>
        /// Running success flag: starts true and is ANDed with each finished batch's results, so
        /// one failure keeps it false.
        /// </summary>
        public bool _CompletedSuccessfully = true;

        /// <summary>
        /// The mask's set bit positions become the ramp levels. At least one bit must be set,
        /// because OrderCalibrateCommands and CreateAllCommands call Max on the levels, which
        /// throws on an empty array.
        /// </summary>
        internal Cube_WRGBCMY_Ramps_Cal(CalDisplay display, System.Collections.BitArray rampMask, CubeDataSet data, IOptionsForIO optionInfo, CubeLUT_Control cubeSourceControls, CalGamut nativeGamut, double cubeDE_Threshold, DeltaEFormulas deltaE_Formula, double gsDE_Threshold, AutoCalLog log)
        {
            this.Display = display;
            this.CubeData = data;
            this.OptionInfo = optionInfo;
            this.Completed = false;

            this.Log = log;

            this.CubeSourceControls = cubeSourceControls;

            CubeDE_Threshold = cubeDE_Threshold;

            GrayscaleDE_Threshold = gsDE_Threshold;

            DeltaE_Formula = deltaE_Formula;

            gammaForumula = optionInfo.GammaController;

            this.is8Bit = optionInfo.Is8Bit;

            this.isVideoLevels = optionInfo.IsVideoLevels;

            NativeGamut = nativeGamut;

            bit_0_perc = Utility.GetBitFromPercent(0, is8Bit, isVideoLevels);
            bit_100_perc = Utility.GetBitFromPercent(100, is8Bit, isVideoLevels);
            bit_50_perc = Utility.GetBitFromPercent(50, is8Bit, isVideoLevels);
            bit_25_perc = Utility.GetBitFromPercent(25, is8Bit, isVideoLevels);
            bit_75_perc = Utility.GetBitFromPercent(75, is8Bit, isVideoLevels);

            // Works on a copy, so the caller's mask is left as it is.
            var maskAsBitarray = new System.Collections.BitArray(rampMask);
            this.ActivePoints = maskAsBitarray.GetActiveBitIndexesAsShorts();


            ReadsWhite = false;
            ReadsBlack = false;

            CommandOrder = OrderCalibrateCommands(ActivePoints, optionInfo);

            // Commands are built in queue order from an array copy, so the queue itself is not
            // drained here.
            AllCommands = CreateAllCommands(CommandOrder.ToArray<ushort>());


            // Starts true, as it is after each batch change, signalling that a new set of points
            // is about to be read.
            SwitchingPoints = true;
        }

        /// <summary>
        /// Closes the current batch and opens the next. The batch's success is folded into the
        /// running flag before the array is replaced. With an empty queue the calibration is marked
        /// Completed and the finished batch is left in place.
        /// </summary>
        private void PopCurrentQueueItem()
        {
            if (AllCurrentCommands.Length > 0)
            {
                _CompletedSuccessfully = AllCurrentCommands.All(command => command.CompletedSuccessfully) && CompletedSuccessfully;
            }

            if (CommandOrder.Count > 0)
            {
                AllCurrentCommands = AddNextSetOfCommands().ToArray();
                currentCommandLoop = 0;
            }
            else
            {
                Completed = true;
            }
        }

        /// <summary>
        /// Dequeues one level and gathers its nodes from AllCommands in the order white, red,
        /// green, blue, cyan, magenta, yellow. Each node is matched by the cube index GetCubeIndex
        /// gives for that color and level. Colors whose node was never built are left out, so a
        /// batch can hold fewer than seven nodes.
        /// </summary>
        private List<ICubeNodeCommand> AddNextSetOfCommands()
        {
            var currentCommands = new List<ICubeNodeCommand>();
            var nextLevel = CommandOrder.Dequeue();
            var nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.White, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.Red, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.Green, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.Blue, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.Cyan, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.Magenta, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            nextCmd = AllCommands.FirstOrDefault((t) => t.CubeDatasetIndex == GetCubeIndex(GamutColor.Yellow, nextLevel, bit_0_perc));
            if (nextCmd != null)
            {
                currentCommands.Add(nextCmd);
            }

            return currentCommands;
        }

        /// <summary>
        /// For each level, builds a grayscale node from the gray measurement at (level, level,
        /// level) and a gamut node for each of the six colors that has a measurement. Afterwards it
        /// labels every node's log with the stage name and links the grayscale nodes into a chain
        /// from brightest to darkest.
        /// </summary>
        private List<ICubeNodeCommand> CreateAllCommands(ushort[] indexList)
        {
            var results = new List<ICubeNodeCommand>();

            foreach (var index in indexList)
            {
                var cubeIndex = CubeCollection.PackTo32Bit(index, index, index);
                // GetSingleMeasure is used without a Try form here, so a gray measurement must
                // exist at every queued level.
                var targetPoint = CubeData.GetSingleMeasure(cubeIndex);

                var currentDeThreshold = GrayscaleDE_Threshold;
                //-1.4% for luma is 15% error.  Only relevent in full range
                if (index == bit_100_perc)
                {
                    currentDeThreshold = .15;
                }

                results.Add(new SetGrayscalePointCube(targetPoint, Display.AutoCalPoints.LutInfo, OptionInfo, CubeSourceControls, currentDeThreshold, DeltaE_Formula, Log));

                SetGamutRGB_Cube cmd = null;
                if (TryGetCubeCommand(GamutColor.Red, index, out cmd))
                {
                    results.Add(cmd);
                }

                if (TryGetCubeCommand(GamutColor.Green, index, out cmd))
                {
                    results.Add(cmd);
                }

                if (TryGetCubeCommand(GamutColor.Blue, index, out cmd))
                {
                    results.Add(cmd);
                }

                if (TryGetCubeCommand(GamutColor.Cyan, index, out cmd))
                {
                    results.Add(cmd);
                }

                if (TryGetCubeCommand(GamutColor.Magenta, index, out cmd))
                {
                    results.Add(cmd);
                }

                if (TryGetCubeCommand(GamutColor.Yellow, index, out cmd))
                {
                    results.Add(cmd);
                }
            }

            results.ForEach((command) =>
            {
                command.PointLog.CommandStageName = "Cube Luminance Ramps";
            });

            // The highest active level is not in the queue, so its gray measurement serves as the
            // reference for the brightest calibrated grayscale node. It is looked up through the
            // colorspace encoding, not the packed cube index.
            var grayCubeIndex = Colorspace.EncodeRGB_Index((ushort)ActivePoints.Max(), (ushort)ActivePoints.Max(), (ushort)ActivePoints.Max());
            MeasureDataPoint previousDataPoint = this.CubeData.GetSingleMeasureByColorspace(grayCubeIndex);

            // Sorting by red index, descending, puts the grayscale nodes from bright to dark, and
            // each one gets the data point of the node just above it. Example: levels 192, 128 and
            // 64 with top level 255 link 192 to 255, 128 to 192 and 64 to 128.
            var grayscaleCommands = results.Where(command => command is SetGrayscalePointCube).OrderByDescending(command => command.DataPoint.RedIndex).ToList();
            if (grayscaleCommands.Count > 0)
            {
                (grayscaleCommands[0] as SetGrayscalePointCube).PreviousDataPoint = previousDataPoint;

                for (int i = 1; i < grayscaleCommands.Count; ++i)
                {
                    (grayscaleCommands[i] as SetGrayscalePointCube).PreviousDataPoint = (grayscaleCommands[i - 1] as SetGrayscalePointCube).DataPoint;
                }
            }

            return results;
        }

        /// <summary>
        /// Lazily loads the first batch when none is loaded. If the queue was already empty, this
        /// marks the calibration Completed and reports true. Otherwise it is true only when every
        /// node of the current batch reports initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (AllCurrentCommands.Length == 0)
                {
                    PopCurrentQueueItem();

                    if (AllCurrentCommands.Length == 0)
                    {
                        return true;
                    }
                }

                return !AllCurrentCommands.Any(command => !command.IsInitialized);
            }
        }

        /// <summary>
        /// Builds the calibration order, and the highest level is always dropped. With more than
        /// two levels left, 0% goes first only when black is auto-adjusted to target rather than
        /// measured; otherwise it is discarded. Then come the levels nearest 50%, 25% and 75%, and
        /// the rest follow from high to low. With two or fewer left, all of them, 0% included, are
        /// queued high to low.
        /// </summary>
        private Queue<ushort> OrderCalibrateCommands(ushort[] commands, IOptionsForIO optionInfo)
        {
            var resultQueue = new Queue<ushort>();
            var commandList = new List<ushort>(commands);

            commandList.Remove(commands.Max());

            if (commandList.Count > 2)
            {
                if (!optionInfo.UseMeasuredBlack && optionInfo.AdjustBlackToTarget)
                {
                    //Only use the 0% command with auto
                    if (commandList.Contains((ushort)bit_0_perc))
                    {
                        RemoveAndEnque(commandList, resultQueue, (ushort)bit_0_perc);
                        ReadsBlack = true;
                    }
                }
                else
                {
                    if (commandList.Contains((ushort)bit_0_perc))
                    {
                        commandList.Remove((ushort)bit_0_perc);
                    }
                }

                if (commandList.Count > 0)
                {
                    var half = GetClosestCommand(commandList, (ushort)bit_50_perc, false);
                    RemoveAndEnque(commandList, resultQueue, half);
                }

                if (commandList.Count > 0)
                {
                    var low = GetClosestCommand(commandList, (ushort)bit_25_perc, false);
                    RemoveAndEnque(commandList, resultQueue, low);
                }

                if (commandList.Count > 0)
                {
                    var hi = GetClosestCommand(commandList, (ushort)bit_75_perc, true);
                    RemoveAndEnque(commandList, resultQueue, hi);
                }

                // Whatever is left after the anchor levels is calibrated from bright to dark.
                commandList = commandList.OrderByDescending((command) => command).ToList();

                while (commandList.Count > 0)
                {
                    RemoveAndEnque(commandList, resultQueue, commandList[0]);
                }
            }
            else
            {
                commandList = commandList.OrderByDescending((command) => command).ToList();
                foreach (var item in commandList)
                {
                    resultQueue.Enqueue(item);
                }
            }

            return resultQueue;
        }

        /// <summary>
        /// Enqueues the level only if it was actually removed from the list, so no level is queued
        /// twice.
        /// </summary>
        private static void RemoveAndEnque(List<ushort> containgList, Queue<ushort> queue, ushort command)
        {
            if (containgList.Remove(command))
            {
                queue.Enqueue(command);
            }
        }

        /// <summary>
        /// Look for the command that is closest to the request bitIndex
        /// </summary>
        private static ushort GetClosestCommand(List<ushort> commandList, ushort bitLevel, bool equidistantReturnsHigher)
        {
            if (commandList.Contains(bitLevel))
            {
                return bitLevel;
            }

            // Both filters include equality, but an exact match has already returned above. The
            // list must not be empty: with no candidate on either side, higherMatch.Value throws,
            // so callers check Count first.
            var lowerBits = commandList.Where((val) => val <= bitLevel);
            var upperBits = commandList.Where((val) => val >= bitLevel);

            ushort? lowerMatch = null;
            ushort? higherMatch = null;

            if (lowerBits.Count() > 0)
            {
                lowerMatch = lowerBits.Max();
            }

            if (upperBits.Count() > 0)
            {
                higherMatch = upperBits.Min();
            }

            if (!lowerMatch.HasValue)
            {
                return higherMatch.Value;
            }
            else if (!higherMatch.HasValue)
            {
                return lowerMatch.Value;
            }

            // highUnits is the distance down to the lower match and lowUnits the distance up to
            // the higher one. The lower match wins only when strictly closer, so a tie returns the
            // higher level. Example: candidates 96 and 160 for a request of 128 are both 32 away,
            // so 160 is returned.
            int highUnits = Math.Abs(bitLevel - lowerMatch.Value);
            int lowUnits = Math.Abs(higherMatch.Value - bitLevel);

            if (highUnits < lowUnits)
            {
                return lowerMatch.Value;
            }

            return higherMatch.Value;
        }

        public bool Completed { get; private set; }

        /// <summary>
        /// Creates a gamut node for the color at this level only when the cube data holds a
        /// measurement at that cube index; otherwise returns false with cmd null.
        /// </summary>
        private bool TryGetCubeCommand(GamutColor color, ushort level, out SetGamutRGB_Cube cmd)
        {
            var cubeIndex = GetCubeIndex(color, level, bit_0_perc);

            MeasureDataPoint cubeDataPoint;
            if (CubeData.TryGetSingleMeasure(cubeIndex, out cubeDataPoint))
            {
                cmd = new SetGamutRGB_Cube(cubeDataPoint, color, Display.AutoCalPoints.LutInfo, OptionInfo, CubeSourceControls, NativeGamut, CubeDE_Threshold, DeltaE_Formula, Log);
                return true;
            }

            cmd = null;
            return false;
        }

        /// <summary>
        /// Turns a color and level into RGB code values through AppUtility, passing the 0% code
        /// along. It packs them into the same index form that nodes store in CubeDatasetIndex.
        /// </summary>
        private static int GetCubeIndex(GamutColor color, ushort level, int bit_0_perc)
        {
            int r, g, b;
            AppUtility.GetRGB_Values(color, level, bit_0_perc, out r, out g, out b);
            return CubeCollection.PackTo32Bit((ushort)r, (ushort)g, (ushort)b);
        }

        /// <summary>
        /// Writes the next RGB values of every node in the current batch into the given LUT.
        /// </summary>
        public void UpdateLut(CubeLUT_Control cubeLut)
        {
            Utility.ForEach(AllCurrentCommands, (command) => UpdateLut_FromCommand(cubeLut, command));
        }

        /// <summary>
        /// Finds the LUT entry at the node's colorspace index. An unfinished node adjusts the
        /// entry's red, green and blue values in place through GetChange, and the result is written
        /// back. The entry is flagged as manually set even when the node is already complete.
        /// </summary>
        private void UpdateLut_FromCommand(CubeLUT_Control cubeLut, ICubeNodeCommand command)
        {
            var cubeIndex = command.ColorspaceIndex;
            var currentPoint = cubeLut.GetBy8BitIndex(cubeIndex);
            if (!command.Completed)
            {
                var currentR = currentPoint.Red;
                var currentG = currentPoint.Green;
                var currentB = currentPoint.Blue;
                var newMeasure = CubeData.GetSingleMeasure(command.CubeDatasetIndex);

                command.GetChange(ref currentR, ref currentG, ref currentB);

                currentPoint.SetRGB_Triplet(currentR, currentG, currentB);
            }

            currentPoint.IsManualSet = true;
        }

        public string StatusMessage
        {
            get
            {
                // The {0} in the localized text is replaced with the number of unfinished nodes
                // across all levels, not just the current batch.
                return CalAppPlatform.Localizer.LOC("CUBE_RAMP_CALIBRATION").Replace("{0}", this.AllCommands.Where((command) => !command.Completed).Count().ToString());
            }
        }

        public IOptionsForIO Options
        {
            get
            {
                return OptionInfo;
            }
        }

        public bool CompletedSuccessfully
        {
            get
            {
                return _CompletedSuccessfully;
            }
        }

        public bool SwitchingPoints
        {
            get;
            private set;
        }

        /// <summary>
        /// Called after each reading. Passes the display to every unfinished node of the batch;
        /// once all of them report completed, it moves to the next level and raises SwitchingPoints
        /// again. SwitchingPoints stays false while the same batch is being re-measured.
        /// </summary>
        public void SetMeasuredState(CalDisplay display)
        {
            SwitchingPoints = false;

            Utility.ForEach(AllCurrentCommands.Where((command) => !command.Completed), (command) =>
            {
                command.SetMeasuredState(display);
            });

            currentCommandLoop++;

            if (AllCurrentCommands.All((command) => command.Completed))
            {
                PopCurrentQueueItem();
                SwitchingPoints = true;
            }
        }

        /// <summary>
        /// Cube indexes still to be measured for this batch; empty once the batch is finished.
        /// </summary>
        public int[] CurrentReadPositions()
        {
            return AllCurrentCommands.Where((command) => !command.Completed).Select((command) => command.CubeDatasetIndex).ToArray<int>();
        }
    }
}
