/*
 * Drives the saturation stage of cube calibration as a step machine that hands out one set of node
 * commands at a time, waits for them to be measured, and then advances. The constructor builds a
 * command for every non-ramp grid colour that has a dataset measurement and keeps them in
 * RemainingCommands. Each stage takes its nodes out of that pool: the 50% split, then 75%, then
 * 25%, then progressively denser sparse cubes, then everything left. After a set, nodes whose
 * initial error exceeds the cut get new nodes placed halfway toward their measured neighbours;
 * these are either run as the following set or folded back into the pool. The caller repeats
 * UpdateLut, measurement at CurrentReadPositions, and SetMeasuredState; SetMeasuredState loads the
 * next set once every current command is complete.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Represents the 2nd tier of algorithms for cube calibration. 
    /// It performs a series of levels of calibration, starting with 
    ///   calibrating the 50%^3, followed by 25%/75%, 
    ///   followed by a sparse cube (adding points in a binary search pattern),
    ///   followed by the remaining points in order.  
    /// </summary>
    internal class Cube_SaturationSweeps : ICubeChildCommand, IComposableCalibrationCommand
    {
        /// <summary>
        /// Stages in run order. Each Additional stage runs the nodes discovered from the preceding
        /// stage's set. SparseCube repeats, alternating with its own discoveries through
        /// SparseLastWasSparse, so SparseCubeAdditional is never assigned in this class.
        /// </summary>
        enum SatStep
        {
            Middles, UpperQuarter, UpperQuarterAdditional, LowerQuarter, LowerQuarterAdditional, SparseCube, SparseCubeAdditional, Remaining, RemainingAdditional, Completed
        }

        /// <summary>
        /// Starts at Middles, the enum's default value, unless the constructor finds no commands
        /// and jumps straight to Completed.
        /// </summary>
        SatStep CurrentCommandStep;
        private CalDisplay Display;
        private IOptions OptionInfo;
        private CubeDataSet CubeData;

        /// <summary>
        /// Grid code values for 100, 0, 50, 25 and 75 percent under the configured bit depth and
        /// video-level range. bit_0_perc also serves as the ceiling at or below which a channel
        /// counts as off in CheckIsRampColor.
        /// </summary>
        private readonly ushort bit_100_perc;
        private readonly ushort bit_0_perc;
        private readonly ushort bit_50_perc;
        private readonly ushort bit_25_perc;
        private readonly ushort bit_75_perc;
        private bool is8Bit;
        private bool isVideoLevels;
        private readonly IGammaFormula gammaForumula;

        /// <summary>
        /// Luminance-ramp indexes, used as the per-channel values when the full command pool is
        /// built.
        /// </summary>
        private readonly ushort[] AllActiveIndexes;
        /// <summary>
        /// Chroma-ramp indexes, the grid from which the split and sparse stages pick their levels.
        /// </summary>
        private readonly ushort[] AllGridIndexes;
        private readonly AutoCalLog Log;

        private CubeLUT_Control CubeSourceControls;
        private CalGamut NativeGamut;
        /// <summary>
        /// True after a sparse level has been issued, so the next SparseCube pass runs that level's
        /// discovered points before another level is popped.
        /// </summary>
        private bool SparseLastWasSparse;
        /// <summary>
        /// Coarsest level on top; one level is popped per sparse pass.
        /// </summary>
        private Stack<List<ushort>> SparseCubeSets;

        private CubeCalibrationParameters CalParameters;
        /// <summary>
        /// Running total of discovered indexes over the whole sweep; GetDiscoveredPoints compares
        /// it against DLC_MaxPoints.
        /// </summary>
        private int AdditionalPointCount;
        /// <summary>
        /// Pool of commands not yet scheduled, keyed by packed 32-bit cube index. Stages remove
        /// what they take, and discovered nodes can be added back.
        /// </summary>
        private Dictionary<int, ICubeNodeCommand> RemainingCommands = new Dictionary<int, ICubeNodeCommand>();
        /// <summary>
        /// Every command created, whether scheduled or not, including discovered ones;
        /// StatusMessage counts the unfinished ones here.
        /// </summary>
        private List<ICubeNodeCommand> AllCommands = new List<ICubeNodeCommand>();

        /// <summary>
        /// Builds the command pool and the sparse levels, then loads the first set, so
        /// currentCommands is ready before the first SetMeasuredState.
        /// </summary>
        internal Cube_SaturationSweeps(CubeCalibrationParameters parameters, CalGamut nativeGamut, AutoCalLog log)
        {
            CalParameters = parameters;
            Display = CalParameters.Display;
            CubeData = CalParameters.CubeData;
            OptionInfo = CalParameters.OptionInfo; 

            Completed = false;
            Log = log;
            CubeSourceControls = CalParameters.CubeControls;
            gammaForumula = OptionInfo.GammaController;

            is8Bit = OptionInfo.Is8Bit;
            isVideoLevels = OptionInfo.IsVideoLevels;

            NativeGamut = nativeGamut;

            bit_100_perc = (ushort)Utility.GetBitFromPercent(100, is8Bit, isVideoLevels);
            bit_0_perc = (ushort)Utility.GetBitFromPercent(0.0, is8Bit, isVideoLevels);
            bit_50_perc = (ushort)Utility.GetBitFromPercent(50, is8Bit, isVideoLevels);
            bit_25_perc = (ushort)Utility.GetBitFromPercent(25, is8Bit, isVideoLevels);
            bit_75_perc = (ushort)Utility.GetBitFromPercent(75, is8Bit, isVideoLevels);

            AllActiveIndexes = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            AllGridIndexes= CubeData.ChromaRamps.GetActiveBitIndexesAsShorts();

            // Descending order only changes the order in which commands are created; the set of
            // keys is the same.
            var orderedActiveIndexes = AllActiveIndexes.OrderByDescending(val => val).ToArray();
            RemainingCommands = CreateAllCommands(orderedActiveIndexes);
            AllCommands = new List<ICubeNodeCommand>(RemainingCommands.Values);

            // With no commands the step jumps to Completed, so the PopCurrentQueueItem call below
            // only sets Completed.
            if (AllCommands.Count == 0)
            {
                this.CurrentCommandStep = SatStep.Completed;
            }

            SparseCubeSets = CreateSparseCubeSet(AllGridIndexes);

            PopCurrentQueueItem();
            SwitchingPoints = true;
        }


        /// <summary>
        /// Builds the next set for the current step and advances the step. Stages that feed on
        /// discoveries read currentCommands before it is overwritten at the end, so their source is
        /// always the set that just finished. When the step is already Completed, this only raises
        /// Completed.
        /// </summary>
        private void PopCurrentQueueItem()
        {
            if (CurrentCommandStep != SatStep.Completed)
            {
                List<ICubeNodeCommand> calibrationPoints = new List<ICubeNodeCommand>();
                var lastStep = CurrentCommandStep;
                switch (CurrentCommandStep)
                {
                    case SatStep.Middles:

                        // The middle split keeps each node's existing DLC_Generation; the later
                        // splits reset it to 0.
                        calibrationPoints.AddRange(GetSplitCommands(bit_50_perc, AllGridIndexes, false, RemainingCommands));
                        calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Middle Sat Points");
                        this.CurrentCommandStep = SatStep.UpperQuarter;
                        break;

                    case SatStep.UpperQuarter:
                        calibrationPoints.AddRange(GetSplitCommands(bit_75_perc, AllGridIndexes,true,RemainingCommands));
                        calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Upper Sat Points");
                        this.CurrentCommandStep = SatStep.UpperQuarterAdditional;
                        break;

                    case SatStep.UpperQuarterAdditional:
                        // currentCommands still holds the 75% set at this point.
                        calibrationPoints.AddRange(GetDiscoveredPoints(currentCommands));
                        calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Discovered Upper Sat Split Points");
                        this.CurrentCommandStep = SatStep.LowerQuarter;
                        break;

                    case SatStep.LowerQuarter:
                        // Points discovered from the 75% additional set are not run now. They go
                        // back into the pool, where a later sparse or remaining pass picks them
                        // up.
                        AddDiscoveredNodesToRemainders(currentCommands);
                        calibrationPoints.AddRange(GetSplitCommands(bit_25_perc, AllGridIndexes,true,RemainingCommands));
                        calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Lower Sat Points");
                        this.CurrentCommandStep = SatStep.LowerQuarterAdditional;
                        break;

                    case SatStep.LowerQuarterAdditional:
                        calibrationPoints.AddRange(GetDiscoveredPoints(currentCommands));
                        calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Discovered Lower Sat Points");
                        this.CurrentCommandStep = SatStep.SparseCube;
                        break;
                        
                    case SatStep.SparseCube:
                        // Each sparse level takes two passes: pop a level and run it, then run the
                        // nodes discovered from it. Once the stack is empty and the last
                        // discoveries have run, the step changes but calibrationPoints stays
                        // empty. SetMeasuredState treats that empty set as done and calls back
                        // into the Remaining case.
                        if (this.SparseCubeSets.Count > 0 || SparseLastWasSparse)
                        {
                            if (SparseLastWasSparse)
                            {
                                calibrationPoints.AddRange(GetDiscoveredPoints(currentCommands));
                                calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Discovered Sparse Cube Points");
                                SparseLastWasSparse = false;
                            }
                            else
                            {
                                // Discoveries from the previous set go back into the pool before
                                // the next level is taken, so a level that covers them can
                                // schedule them.
                                AddDiscoveredNodesToRemainders(currentCommands);
                                List<ushort> sparseCubePoints = SparseCubeSets.Pop();
                                calibrationPoints.AddRange(GetSparseCubeCommands(sparseCubePoints.ToArray(), AllGridIndexes, RemainingCommands));
                                calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Sparse Cube Points");
                                SparseLastWasSparse = true;
                            }
                        }
                        else
                        {
                            this.CurrentCommandStep = SatStep.Remaining;
                        }
                        break;

                    case SatStep.Remaining:
                        AddDiscoveredNodesToRemainders(currentCommands);
                        // Every node still in the pool, including nodes folded back from earlier
                        // discoveries.
                        calibrationPoints.AddRange(this.RemainingCommands.Values);
                        calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Remaining Sat Points");
                        this.CurrentCommandStep = SatStep.RemainingAdditional;
                        break;

                    case SatStep.RemainingAdditional:
                        {
                            // Repeats, each time refining from the previous set, until a pass
                            // discovers nothing. That empty set ends the sweep on the next
                            // advance.
                            var discoveredPoints = GetDiscoveredPoints(currentCommands);
                            calibrationPoints.AddRange(discoveredPoints);
                            if (calibrationPoints.Count == 0)
                            {
                                this.CurrentCommandStep = SatStep.Completed;
                            }
                            else
                            {
                                calibrationPoints.ForEach(command => command.PointLog.CommandStageName = "Final refinement points");
                            }
                        }
                        break;
                }

                this.currentCommands = calibrationPoints.ToArray();
                AppLogger.LogMessage(0, "Switched sat step from " + lastStep.ToString() + " to " + CurrentCommandStep.ToString());
            }
            else
            {
                Completed = true;
            }

            // Counts SetMeasuredState rounds within the set just loaded.
            currentCommandLoop = 0;
        }

        public bool Completed { get; private set; }

        private List<ICubeNodeCommand> GetCurrentMeasurePoints()
        {
            return currentCommands.Where(command => !command.Completed).ToList();
        }

        /// <summary>
        /// Applies each current command's pending correction to its LUT node. Call this between
        /// rounds, before the next measurement.
        /// </summary>
        public void UpdateLut(CubeLUT_Control cubeLut)
        {
            currentCommands.ForEach(command => UpdateLut_FromCommand(cubeLut, command));
        }
        
        private void UpdateLut_FromCommand(CubeLUT_Control cubeLut, ICubeNodeCommand command)
        {
            var encodedIndex = command.ColorspaceIndex;
            var lutPoint = cubeLut.GetBy8BitIndex(encodedIndex);
            // Finished commands keep their LUT values but still get IsManualSet below, so every
            // node in the current set stays flagged.
            if (!command.Completed)
            {
                double newR = lutPoint.Red, newG = lutPoint.Green, newB = lutPoint.Blue;
                var dataPoint = CubeData.GetSingleMeasure(command.CubeDatasetIndex);
                // Starts from the node's current RGB and lets the command adjust it in place.
                command.GetChange(ref newR, ref newG, ref newB);
                lutPoint.SetRGB_Triplet(newR, newG, newB);
            }

            lutPoint.IsManualSet = true;
        }

        public bool IsInitialized
        {
            get
            {
                // An empty set reports initialized, so the empty transitional sets never hold up
                // the caller.
                if (currentCommands.Count() == 0)
                {
                    return true;
                }
                else
                {
                    return !currentCommands.Any(command => !command.IsInitialized);
                }
            }
        }

        /// <summary>
        /// Only indexes with a measurement in the dataset get a command. Otherwise command is null,
        /// and GetDiscoveredPoints relies on that null.
        /// </summary>
        private bool TryGetCubeCommand(int cubeIndex, out SetGamutRGB_Cube command)
        {
            MeasureDataPoint dataPoint;
            if (CubeData.TryGetSingleMeasure(cubeIndex, out dataPoint))
            {
                command = new SetGamutRGB_Cube(dataPoint, Display.AutoCalPoints.LutInfo, OptionInfo, CubeSourceControls, NativeGamut, CalParameters.CubeDE_Threshold, CalParameters.DeltaE_Formula, Log);
                return true;
            }

            command = null;
            return false;
        }

        /// <summary>
        /// Takes the cube of all active values on each channel, skips ramp and gray colours, and
        /// keys each command by its packed index. Example with bit_0_perc 0 and values {0,128,255}:
        /// of 27 colours, 3 grays, 6 single primaries and 6 two-equal-with-zero colours are
        /// skipped, leaving 12.
        /// </summary>
        private Dictionary<int, ICubeNodeCommand> CreateAllCommands(ushort[] activePoints)
        {
            var commands = new Dictionary<int, ICubeNodeCommand>();
            foreach (var redIndex in activePoints)
            {
                foreach (var greenIndex in activePoints)
                {
                    foreach (var blueIndex in activePoints)
                    {
                        // Arguments go in blue, green, red order, but the test is symmetric in its
                        // three arguments, so the result is the same.
                        if (!CheckIsRampColor(blueIndex, greenIndex, redIndex, bit_0_perc))
                        {
                            SetGamutRGB_Cube command;
                            var cubeIndex = CubeCollection.PackTo32Bit(blueIndex, greenIndex, redIndex);
                            if (TryGetCubeCommand(cubeIndex, out command))
                            {
                                commands.Add(cubeIndex, command);
                            }
                        }
                    }
                }
            }

            return commands;
        }

        /// <summary>
        /// True for gray, for a single primary (the other two channels at or below bit_0_perc), or
        /// for two equal channels with the third off. Each test appears for every channel pairing,
        /// so permuting the arguments never changes the result. Example with bit_0_perc 16:
        /// (200,200,16) is true, (200,180,16) is false.
        /// </summary>
        private static bool CheckIsRampColor(ushort redIndex, ushort greenIndex, ushort blueIndex, ushort bit_0_perc)
        {
            // handle ramps and gray
            if (redIndex == greenIndex && greenIndex == blueIndex)
            {
                return true;
            }

            // handle red only
            if (greenIndex <= bit_0_perc && blueIndex <= bit_0_perc)
            {
                return true;
            }

            // handle green only
            if (redIndex <= bit_0_perc && blueIndex <= bit_0_perc)
            {
                return true;
            }

            // handle blue only
            if (greenIndex <= bit_0_perc && redIndex <= bit_0_perc)
            {
                return true;
            }

            // handle green/blue
            if (greenIndex == blueIndex && redIndex <= bit_0_perc)
            {
                return true;
            }

            // handle red/blue
            if (redIndex == blueIndex && greenIndex <= bit_0_perc)
            {
                return true;
            }

            // handle green/red
            if (greenIndex == redIndex && blueIndex <= bit_0_perc)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the split triplets that are still in the pool and removes each one from the pool,
        /// so a node is scheduled only once. Duplicate triplets, which arise when the closest value
        /// is also an end value, are ignored because the second lookup misses.
        /// </summary>
        private List<ICubeNodeCommand> GetSplitCommands(ushort targetPoint, ushort[] activePoints, bool setCubeGeneration, Dictionary<int, ICubeNodeCommand> remainingCubePoints)
        {
            var allTriplets = GetSplitCommandTriplets(targetPoint, activePoints, bit_0_perc, is8Bit);
            var commands = new List<ICubeNodeCommand>();
            foreach (var triplet in allTriplets)
            {
                if (remainingCubePoints.ContainsKey(triplet.IntIndex))
                {
                    var command = remainingCubePoints[triplet.IntIndex];
                    if (setCubeGeneration)
                    {
                        // Generation 0 makes these nodes roots, so nodes discovered from them
                        // start at generation 1.
                        command.DLC_Generation = 0;
                    }

                    remainingCubePoints.Remove(triplet.IntIndex);
                    commands.Add(command);
                }
            }

            return commands;
        }

        /// <summary>
        /// Combines the levels {lowest, closest to target, highest} on each channel and keeps only
        /// non-ramp colours with at least one channel at the target level. Example with grid
        /// 0..255, target 128 and bit_0_perc 0: 19 of the 27 combinations contain 128. Removing the
        /// 128 gray, three single primaries and three two-equal-with-zero colours leaves 12.
        /// </summary>
        public static List<RGB_Triplet> GetSplitCommandTriplets(ushort targetPoint, ushort[] activePoints, ushort bit_0_perc, bool is8Bit)
        {
            ushort lowIndex = activePoints.Min();
            ushort highIndex = activePoints.Max();
            var closestIndex = GetClosestIndex(activePoints, targetPoint);
            var selectionIndexes = new ushort[] { lowIndex, closestIndex, highIndex };
            List<RGB_Triplet> triplets = new List<RGB_Triplet>();
            foreach (var blueIndex in selectionIndexes)
            {
                foreach (var greenIndex in selectionIndexes)
                {
                    foreach (var redIndex in selectionIndexes)
                    {
                        if (!CheckIsRampColor(redIndex, greenIndex, blueIndex, bit_0_perc))
                        {
                            if (blueIndex == closestIndex || greenIndex == closestIndex || redIndex == closestIndex)
                            {
                                triplets.Add(new RGB_Triplet(redIndex, greenIndex, blueIndex, is8Bit));
                            }
                        }
                    }
                }
            }

            return triplets;
        }

        /// <summary>
        /// Linear scan. On a tie the earlier element wins because the comparison is strict. Element
        /// 0 is read up front, so an empty array throws.
        /// </summary>
        private static ushort GetClosestIndex(ushort[] activePoints, double splitTarget)
        {
            var closestIndex = activePoints[0];
            for (int i = 0; i < activePoints.Length; i++)
            {
                if (Math.Abs(activePoints[i] - splitTarget) < Math.Abs(closestIndex - splitTarget))
                {
                    closestIndex = activePoints[i];
                }
            }

            return closestIndex;
        }

        /// <summary>
        /// Builds a full cube from the lowest and highest grid values plus each requested value
        /// snapped to the grid, then takes the members still in the pool. Ramp colours were never
        /// put in the pool, so they drop out here. Example: requested {128} on grid 0..255 gives
        /// levels {0,128,255}, so at most 27 colours.
        /// </summary>
        private List<ICubeNodeCommand> GetSparseCubeCommands(ushort[] requestedInnerPoints, ushort[] activePoints, Dictionary<int, ICubeNodeCommand> remainingCubePoints)
        {
            ushort lowIndex = activePoints.Min();
            ushort highIndex = activePoints.Max();
            var allRequested = new List<ushort>() { lowIndex };
            foreach (var searchPoint in requestedInnerPoints)
            {
                allRequested.Add(GetClosestIndex(activePoints, searchPoint));
            }

            allRequested.Add(highIndex);
            // Distinct drops a requested value that snapped onto an end value.
            var allTriplets = RGB_Triplet.GetCube(allRequested.Distinct().OrderBy(index => index).ToArray(), is8Bit);

            var commands = new List<ICubeNodeCommand>();
            foreach (var triplet in allTriplets)
            {
                if (remainingCubePoints.ContainsKey(triplet.IntIndex))
                {
                    var command = remainingCubePoints[triplet.IntIndex];
                    remainingCubePoints.Remove(triplet.IntIndex);
                    commands.Add(command);
                }
            }

            return commands;
        }

        /// <summary>
        /// Discovers nodes from the last set and puts them into the pool instead of running them.
        /// Dictionary.Add throws if the key is already present.
        /// </summary>
        private void AddDiscoveredNodesToRemainders(IEnumerable<ICubeNodeCommand> lastCalibrationPoints)
        {
            // pre-discovering all additionals
            var discoveredPoints = GetDiscoveredPoints(lastCalibrationPoints);
            discoveredPoints.ForEach(command => command.PointLog.CommandStageName = "Discovered 2nd Tier AdditionalPoints");
            foreach (var discoveredPoint in discoveredPoints)
            {
                var key = CubeCollection.PackTo32Bit(discoveredPoint.DataPoint.RedIndex, discoveredPoint.DataPoint.GreenIndex, discoveredPoint.DataPoint.BlueIndex);
                RemainingCommands.Add(key, discoveredPoint);
            }
        }
        /// <summary>
        /// Picks the worst nodes of the last set and proposes up to six neighbour indexes for each.
        /// It registers those indexes with the cube controller and creates commands for the ones
        /// that have a measurement. Returns only the new commands, which also join AllCommands.
        /// </summary>
        private List<ICubeNodeCommand> GetDiscoveredPoints(IEnumerable<ICubeNodeCommand> lastCalibrationPoints)
        {
            // pick highest error points, only the worst points
            var orderedCalibrationPoints = new List<ICubeNodeCommand>();
            foreach (var point in lastCalibrationPoints)
            {
                // Example: CubeDE_Threshold 1.0 and DLC_Threshold 2.0 make the cut 2.0, so a node
                // with initial error 2.5 qualifies and one with 1.8 does not.
                if (point.InitialDe > this.CalParameters.CubeDE_Threshold * this.CalParameters.DLC_Threshold)
                {
                    orderedCalibrationPoints.Add(point);
                }
            }

            // Worst first, so the DLC_MaxPoints budget goes to the largest errors.
            orderedCalibrationPoints = orderedCalibrationPoints.OrderByDescending(point => point.InitialDe).ToList();


            // find new points to add
            var additionalCubeIndexes = new List<Tuple<ulong, ICubeNodeCommand>>();
            foreach (var point in orderedCalibrationPoints)
            {
                // The budget is checked once per node. A node that starts just under the cap can
                // still add all six candidates, taking the total up to five past the cap.
                if (AdditionalPointCount < CalParameters.DLC_MaxPoints)
                {
                    // Slots hold the red, green and blue low/high candidates in that order; null
                    // means no usable midpoint on that side.
                    ulong?[] indexes = new ulong?[6];
                    GetRedIndexes(point, out indexes[0], out indexes[1]);
                    GetGreenIndexes(point, out indexes[2], out indexes[3]);
                    GetBlueIndexes(point, out indexes[4], out indexes[5]);

                    foreach (var chosenIndex in indexes)
                    {
                        if (chosenIndex != null)
                        {
                            additionalCubeIndexes.Add(new Tuple<ulong, ICubeNodeCommand>(chosenIndex.Value, point));
                            AdditionalPointCount++;
                        }
                    }
                }
            }

            // Sorting by index puts repeats of the same index next to each other, which the
            // lastIndex check below depends on.
            additionalCubeIndexes = additionalCubeIndexes.OrderBy(point => point.Item1).ToList();
            var uniqueIndexes = additionalCubeIndexes.Select(point => point.Item1).Distinct().OrderBy(point => point).ToList();

            (OptionInfo.SelectedCubeController as LuminanceRampCubeDescription).AddDynamicPoints(uniqueIndexes);

            var newPoints = new List<ICubeNodeCommand>();
            // MaxValue as the start value makes the first index count as new.
            var lastIndex = ulong.MaxValue;
            SetGamutRGB_Cube newPoint = null;

            foreach (var additionalPoint in additionalCubeIndexes)
            {
                // Only the first tuple for each index builds a command. Later tuples for the same
                // index reuse newPoint to update its generation.
                if (lastIndex != additionalPoint.Item1)
                {
                    ushort redIndex, greenIndex, blueIndex;
                    // Converts from the 64-bit colourspace encoding to the 32-bit key the dataset
                    // uses.
                    Colorspace.DecodeIndexRGB(additionalPoint.Item1, out redIndex, out greenIndex, out blueIndex);
                    var colorspaceIndex = CubeCollection.PackTo32Bit(redIndex, greenIndex, blueIndex);

                    // A failed lookup leaves newPoint null, so the generation update below is
                    // skipped for every parent of that index.
                    if (TryGetCubeCommand(colorspaceIndex, out newPoint))
                    {
                        newPoints.Add(newPoint);
                    }
                }

                // A shared child takes one more than the highest generation among its parents, and
                // that parent becomes DLC_Parent. An index with no dataset measurement has no
                // command and is skipped.
                if (newPoint != null && newPoint.DLC_Generation <= additionalPoint.Item2.DLC_Generation)
                {
                    newPoint.DLC_Generation = additionalPoint.Item2.DLC_Generation + 1;
                    newPoint.DLC_Parent = additionalPoint.Item2;
                }

                lastIndex = additionalPoint.Item1;
            }

            // Adding the new commands here makes StatusMessage count them.
            AllCommands.AddRange(newPoints);
            return newPoints;
        }

        // determines the next possible red index to use - preference is low interweave
        private void GetRedIndexes(ICubeNodeCommand center, out ulong? redLowIndex, out ulong? redHighIndex)
        {
            // Finds the nearest measured red values below and above this node among measurements
            // with the same green and blue, then proposes the available index nearest to each
            // midpoint. A candidate equal to either end is dropped. Example: red 128 with nearest
            // lower red 64 aims at 96. If AvailableIndexes holds only 64 and 128, the pick is an
            // end, so redLowIndex stays null.
            ushort currentRedIndex = center.DataPoint.RedIndex;
            redLowIndex = null;
            redHighIndex = null;
            var allRedsWithSameGb = CubeData.Measurements.Where(point => point.GreenIndex == center.DataPoint.GreenIndex && point.BlueIndex == center.DataPoint.BlueIndex).Select(point => point.RedIndex);

            var redSubsetLow = allRedsWithSameGb.Where(index => index < currentRedIndex);
            var redSubsetHigh = allRedsWithSameGb.Where(index => index > currentRedIndex);

            // No measured red below means this node is the low edge of its row, so there is no low
            // candidate.
            if (redSubsetLow.Count() > 0)
            {
                ushort currentMax = redSubsetLow.Max();
                // Adding two ushorts promotes to int, so the sum cannot overflow before the
                // halving.
                ushort redSelectedIndex = GetClosestIndex(CubeData.AvailableIndexes, (currentMax + currentRedIndex) / 2.0);
                if (redSelectedIndex != currentMax && redSelectedIndex != currentRedIndex)
                {
                    // Returned in the 64-bit colourspace encoding that GetDiscoveredPoints later
                    // decodes.
                    redLowIndex = Colorspace.EncodeRGB_Index(redSelectedIndex, center.DataPoint.GreenIndex, center.DataPoint.BlueIndex);
                }
            }

            if (redSubsetHigh.Count() > 0)
            {
                ushort currentMin = redSubsetHigh.Min();
                ushort redSelectedIndex = GetClosestIndex(CubeData.AvailableIndexes, (currentMin + currentRedIndex) / 2.0);
                if (redSelectedIndex != currentMin && redSelectedIndex != currentRedIndex)
                {
                    redHighIndex = Colorspace.EncodeRGB_Index(redSelectedIndex, center.DataPoint.GreenIndex, center.DataPoint.BlueIndex);
                }
            }
        }

        // determines the next possible green index to use - preference is low interweave
        private void GetGreenIndexes(ICubeNodeCommand center, out ulong? greenLowIndex, out ulong? greenHighIndex)
        {
            // Same search as GetRedIndexes, but along the green axis with red and blue held fixed.
            ushort currentGreenIndex = center.DataPoint.GreenIndex;
            greenLowIndex = null;
            greenHighIndex = null;
            var allGreensWithSameRb = CubeData.Measurements.Where(point => point.RedIndex == center.DataPoint.RedIndex && point.BlueIndex == center.DataPoint.BlueIndex).Select(point => point.GreenIndex);

            var greenSubsetLow = allGreensWithSameRb.Where(index => index < currentGreenIndex);
            var greenSubsetHigh = allGreensWithSameRb.Where(index => index > currentGreenIndex);

            if (greenSubsetLow.Count() > 0)
            {
                ushort currentMax = greenSubsetLow.Max();
                ushort greenSelectedIndex = GetClosestIndex(CubeData.AvailableIndexes, (currentMax + currentGreenIndex) / 2.0);
                if (greenSelectedIndex != currentMax && greenSelectedIndex != currentGreenIndex)
                {
                    greenLowIndex = Colorspace.EncodeRGB_Index(center.DataPoint.RedIndex, greenSelectedIndex, center.DataPoint.BlueIndex);
                }
            }

            if (greenSubsetHigh.Count() > 0)
            {
                ushort currentMin = greenSubsetHigh.Min();
                ushort greenSelectedIndex = GetClosestIndex(CubeData.AvailableIndexes, (currentMin + currentGreenIndex) / 2.0);
                if (greenSelectedIndex != currentMin && greenSelectedIndex != currentGreenIndex)
                {
                    greenHighIndex = Colorspace.EncodeRGB_Index(center.DataPoint.RedIndex, greenSelectedIndex, center.DataPoint.BlueIndex);
                }
            }
        }

        // determines the next possible blue index to use - preference is low interweave
        private void GetBlueIndexes(ICubeNodeCommand center, out ulong? blueLowIndex, out ulong? blueHighIndex)
        {
            // Same search along the blue axis, with red and green held fixed.
            ushort currentBlueIndex = center.DataPoint.BlueIndex;
            blueLowIndex = null;
            blueHighIndex = null;
            var allBluesWithSameRG = CubeData.Measurements.Where(point => point.RedIndex == center.DataPoint.RedIndex && point.GreenIndex == center.DataPoint.GreenIndex).Select(point => point.BlueIndex);

            var blueSubsetLow = allBluesWithSameRG.Where(index => index < currentBlueIndex);
            var blueSubsetHigh = allBluesWithSameRG.Where(index => index > currentBlueIndex);

            if (blueSubsetLow.Count() > 0)
            {
                ushort currentMax = blueSubsetLow.Max();
                ushort blueSelectedIndex = GetClosestIndex(CubeData.AvailableIndexes, (currentMax + currentBlueIndex) / 2.0);
                if (blueSelectedIndex != currentMax && blueSelectedIndex != currentBlueIndex)
                {
                    blueLowIndex = Colorspace.EncodeRGB_Index(center.DataPoint.RedIndex, center.DataPoint.GreenIndex, blueSelectedIndex);
                }
            }

            if (blueSubsetHigh.Count() > 0)
            {
                ushort currentMin = blueSubsetHigh.Min();
                ushort blueSelectedIndex = GetClosestIndex(CubeData.AvailableIndexes, (currentMin + currentBlueIndex) / 2.0);
                if (blueSelectedIndex != currentMin && blueSelectedIndex != currentBlueIndex)
                {
                    blueHighIndex = Colorspace.EncodeRGB_Index(center.DataPoint.RedIndex, center.DataPoint.GreenIndex, blueSelectedIndex);
                }
            }
        }

        public string StatusMessage
        {
            get
            {
                // Middles reports only the unfinished count. Later steps also report how many
                // current nodes exceed the discovery cut, CubeDE_Threshold times DLC_Threshold.
                switch (CurrentCommandStep)
                {
                    case SatStep.Middles:
                        return Localizer.LOC("CUBE_SATURATION_CALIBRATION").Replace("{0}", AllCommands.Where(command => !command.Completed).Count().ToString());
                    default:
                        {
                            // Holds the count of commands not yet finished across AllCommands,
                            // discovered ones included.
                            var completedCommands = AllCommands.Where(command => !command.Completed).Count();
                            var cubeDLCCommands = currentCommands.Where(command => command.InitialDe> this.CalParameters.CubeDE_Threshold * this.CalParameters.DLC_Threshold).Count();
                            return string.Format(Localizer.LOC("CUBE_SATURATION_DLC_CALIBRATION"), completedCommands, cubeDLCCommands);
                        }
                }
            }
        }

        public IOptionsForIO Options
        {
            get
            {
                return OptionInfo;
            }
        }

        /// <summary>
        /// Starts true and is only ever ANDed with the results of finished sets in
        /// SetMeasuredState.
        /// </summary>
        public bool CompletedSuccessfully { get; private set; } = true;
        int currentCommandLoop;
        /// <summary>
        /// Starts as an empty array and is replaced as a whole by PopCurrentQueueItem.
        /// </summary>
        public ICubeNodeCommand[] currentCommands = new ICubeNodeCommand[0];

        /// <summary>
        /// True right after a new set is loaded, until the next SetMeasuredState.
        /// </summary>
        public bool SwitchingPoints { get; private set; }

        /// <summary>
        /// Set the measured state for the current calibration commands
        /// </summary>
        /// <param name="display"></param>
        public void SetMeasuredState(CalDisplay display)
        {
            // Cleared first because this round measures the set that is already loaded.
            SwitchingPoints = false;
            // Only unfinished commands take the new measurement; finished ones keep their state.
            currentCommands.Where(command => !command.Completed).ForEach(command => command.SetMeasuredState(display));
            currentCommandLoop++;

            // All on an empty sequence is already true, so the count check below covers a case
            // this line already handles.
            var repeat = currentCommands.All(command => command.Completed);
            if (currentCommands.Count() == 0)
            {
                repeat = true;
            }

            // The success check must read the finished set before PopCurrentQueueItem replaces it.
            if (repeat)
            {
                // Every finished set must have succeeded for the sweeps to report success.
                CompletedSuccessfully = currentCommands.All(command => command.CompletedSuccessfully) && CompletedSuccessfully;
                PopCurrentQueueItem();
                SwitchingPoints = true;
            }
        }

        /// <summary>
        /// Builds the sparse levels as a stack: the full list at the bottom, then repeated
        /// thinnings that keep the first and last elements and every other interior one, until
        /// three or fewer remain. Example: nine values a0..a8 give [a0,a2,a4,a6,a8], then
        /// [a0,a4,a8]. Popping returns the coarsest level first and the full list last.
        /// </summary>
        private static Stack<List<ushort>> CreateSparseCubeSet(IEnumerable<ushort> activeIndexes)
        {
            Stack<List<ushort>> setList = new Stack<List<ushort>>();
            setList.Push(activeIndexes.ToList());

            var activeElements = activeIndexes.ToList();
            // A list of three or fewer values pushes only the full list.
            while (activeElements.Count > 3)
            {
                var currentCounts = new List<ushort>();
                currentCounts.Add(activeElements.First());

                for (int i = 1; i < activeElements.Count - 1; i++)
                {
                    bool isSelectedIndex;
                    // Parity decides which interior elements survive. Example: eight values a0..a7
                    // keep a1, a3 and a5, giving [a0,a1,a3,a5,a7].
                    if (activeElements.Count % 2 == 0)
                    {
                        isSelectedIndex = (i - 1) % 2 == 0;
                    }
                    else
                    {
                        isSelectedIndex = i % 2 == 0;
                    }
                    if (isSelectedIndex)
                    {
                        currentCounts.Add(activeElements[i]);
                    }
                }

                currentCounts.Add(activeElements.Last());
                setList.Push(currentCounts);
                activeElements = currentCounts;
            }

            return setList;
        }

        public int[] CurrentReadPositions()
        {
            // Pattern positions to measure next, one for each unfinished current command.
            return currentCommands.Where(command => command.Completed == false).Select(command => command.DataPoint.PatternIndex).ToArray();
        }
    }
}
