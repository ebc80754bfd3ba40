/*
 * Turns a display measurement log into a denser characterization profile and offers a filter that
 * keeps only monotonic LUT nodes. GenerateBasicRamps yields the white, side and cube signal grids.
 * GetProfileEmulationData gathers known nodes keyed by encoded signal index: log points first,
 * then the eight primary and secondary readings, then caller-supplied extra nodes, each later
 * source overwriting an earlier one. It then fills ramp edges with 1-D splines, asks the natural
 * neighbour interpolator for the missing shell and center grid points, and adds a below-black
 * floor layer. While it runs it overrides the shared TargetOptions on targetInfo and restores them
 * before the floor layer is built; ResizeProfileDetail turns the result into XYZ characterization
 * data.
 */
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Provides functionality to convert display measurement logs into display characterization profiles.
    /// </summary>
    /// <remarks>LogToProfile class contains methods for generating basic ramps, resizing profile details,
    /// and emulating profile data based on provided targeting information. It is primarily used in scenarios involving
    /// color management and display calibration.</remarks>
    internal class LogToProfile
    {
        /// <summary>
        /// Input space and value space handed to the natural neighbour interpolation in
        /// GetProfileEmulationData. Both are public static and writable, so changing them affects
        /// every later call in the process.
        /// </summary>
        public static ColorspaceLUT_LookUpSpace InputSpace = ColorspaceLUT_LookUpSpace.ICtCp;
        public static ColorspaceLUT_LookUpSpace ValueSpace = ColorspaceLUT_LookUpSpace.deICtCp_240;

        /// <summary>
        /// Builds three ascending signal ramps from blackLevel up to peakLevel. Below the half-tone
        /// bit each list samples at half its step, above it at the full step, and peakLevel closes
        /// each list. Example, 8-bit with black 16 and peak 235: whiteList is 16,18,…,126, then
        /// 128,132,…,232, then 235; sideList is 16,20,…,124, 128,136,…,232, 235; cubeList is
        /// 16,24,…,120, 128,144,…,224, 235. Values are multiples of the step, so blackLevel is
        /// included only when it is such a multiple.
        /// </summary>
        public static void GenerateBasicRamps(short blackLevel, short peakLevel, bool is8Bit, out List<short> whiteList, out List<short> sideList, out List<short> cubeList)
        {
            whiteList = new List<short>();
            sideList = new List<short>();
            cubeList = new List<short>();

            // The 10-bit steps are four times the 8-bit ones, so both depths give the same grid
            // spacing relative to full scale.
            short whiteStep = (short)(is8Bit ? 4 : 16);
            short sideStep = (short)(is8Bit ? 8 : 32);
            short cubeStep = (short)(is8Bit ? 16 : 64);
            short halfToneBit = (short)(is8Bit ? 128 : 512);

            for (short signalBit = blackLevel; signalBit <= peakLevel + sideStep; signalBit++)
            {
                // Dark signals get twice the density of the upper range.
                if (signalBit < halfToneBit)
                {

                    // Modulo rather than counting from blackLevel, so samples sit on fixed
                    // multiples of the half step regardless of where black starts.
                    if (signalBit % (whiteStep / 2) == 0) whiteList.Add(signalBit);
                    if (signalBit % (sideStep / 2) == 0) sideList.Add(signalBit);
                    if (signalBit % (cubeStep / 2) == 0) cubeList.Add(signalBit);
                }
                else if (signalBit < peakLevel)
                {
                    //Fill out higher ranges.
                    if (signalBit % whiteStep == 0) whiteList.Add(signalBit);
                    // No sample equals peakLevel here because this branch needs signalBit <
                    // peakLevel, so the peak added below is never a duplicate.
                    if (signalBit % sideStep == 0) sideList.Add(signalBit);
                    if (signalBit % cubeStep == 0) cubeList.Add(signalBit);
                }
                else
                {
                    //Finish up
                    whiteList.Add(peakLevel);
                    // The peak is appended once and the loop ends, so the peakLevel + sideStep
                    // bound is only an outer limit.
                    sideList.Add(peakLevel);
                    cubeList.Add(peakLevel);
                    break;
                }
            }
        }
        /// <summary>
        /// Runs GetProfileEmulationData and converts every returned node to XYZ through its signal
        /// index. Each value becomes one colorspace-indexed data row, and the rows plus the
        /// target's bit depth and video-level flag form the new DisplayCharacterization.
        /// </summary>
        public static DisplayCharacterization ResizeProfileDetail(TargetingInfo targetInfo, IList<short> whiteIndexes, IList<short> sideIndexes, IList<short> centerIndexes, List<INN_Node> extraNodes)
        {
            List<INN_Node> newNodes = GetProfileEmulationData(targetInfo, whiteIndexes, sideIndexes, centerIndexes, extraNodes);
            List<XML_DataSet_XYZData> modelData = new List<XML_DataSet_XYZData>();
            foreach (INN_Node node in newNodes)
            {
                // The XYZ components are read in the signal direction, so each row describes the
                // light produced at that node's signal coordinates.
                Tuple<double, double, double> values = node.GetValues(ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);
                XML_DataSet_XYZData profileData = new XML_DataSet_XYZData() { IsColorspaceIndex = true, Index = node.SignalIndex, X = values.Item1, Y = values.Item2, Z = values.Item3 };
                modelData.Add(profileData);
            }
            return new DisplayCharacterization(modelData, targetInfo.Is8Bit, targetInfo.IsVideoLevels);
        }
        /// <summary>
        /// Merges measured and supplied nodes, then fills ramp edges via BuildEdges. Shell points
        /// of the side grid and every point of the center grid that are not yet known are solved by
        /// natural neighbour interpolation, then the below-black floor layer is added. Returns
        /// known and interpolated nodes together. targetInfo.TargetOptions is modified during the
        /// call and restored before BuildProfileStepDown, so node construction in between sees a
        /// D65 gamut with a 2.2 power-function gamma.
        /// </summary>
        public static List<INN_Node> GetProfileEmulationData(TargetingInfo targetInfo, IList<short> whiteIndexes, IList<short> sideIndexes, IList<short> centerIndexes, List<INN_Node> extraNodes)
        {
            //Create modeled result for the new sizing grid.  Use NN for actual interpolation.
            //Must adhere to REC709-TV gamut.
            GammaFormulas priorFormaula = targetInfo.TargetOptions.GammaFormula;
            // These five option values are saved so that the temporary overrides below can be
            // undone before returning.
            double priorGamma = targetInfo.TargetOptions.Gamma;
            CalGamut priorGamut = targetInfo.TargetOptions.GamutCoordinates;
            double priorMasteringMin = targetInfo.TargetOptions.MasteringMin;
            double priorMasteringMax = targetInfo.TargetOptions.MasteringMax;
            // Every node built or converted from here until the restore lines uses these overrides
            // through targetInfo.
            targetInfo.TargetOptions.GamutCoordinates = CalGamut.GetD65();
            targetInfo.TargetOptions.GammaFormula = GammaFormulas.PowerFunction;
            targetInfo.TargetOptions.Gamma = 2.2;

            Dictionary<ulong, INN_Node> inputData = new Dictionary<ulong, INN_Node>();

            double peakValue = targetInfo.Peak_Value;
            double blackValue = targetInfo.Perc0_Value;
            double referenceValue = targetInfo.ReferenceY;

            // Each log point becomes a signal-based node carrying its measured XYZ.
            foreach (CharacterizationPoint raw_node in targetInfo.Log.CharacterizationPoints)
            {
                SignalBasedNode signalData = ProfilesUtilities.AddRGB_basedNode(raw_node.R, raw_node.G, raw_node.B, raw_node.X, raw_node.Y, raw_node.Z, targetInfo);
                // Points that map to the same encoded signal index collapse into one entry, and
                // the later point in log order wins.
                if (inputData.ContainsKey(signalData.SignalIndex))
                {
                    inputData[signalData.SignalIndex] = signalData;
                }
                else
                {
                    inputData.Add(signalData.SignalIndex, signalData);
                }
                targetInfo.Log.CharacterizationPoints.IndexOf(raw_node);
            }

            #region -- Fill for the basic RGBCMYW and Gray scale extremes.  Needed for PQ sizing
            // The peak, black and six primary and secondary readings from the log overwrite any
            // log point at the same signal index.
            List<INN_Node> bestMaxData = GetRangeStops(targetInfo);

            //Now fill out the input data
            foreach (INN_Node modelPoint in bestMaxData)
            {
                // Same last-wins merge as for the log points, so these dedicated readings take
                // priority.
                if (inputData.ContainsKey(modelPoint.SignalIndex))
                {
                    inputData[modelPoint.SignalIndex] = modelPoint;
                }
                else
                {
                    inputData.Add(modelPoint.SignalIndex, modelPoint);
                }
            }
            #endregion

            // extraNodes go in last, so they override both the log points and the readings above.
            foreach (INN_Node node in extraNodes)
            {
                if (inputData.ContainsKey(node.SignalIndex))
                {
                    inputData[node.SignalIndex] = node;
                }
                else
                {
                    inputData.Add(node.SignalIndex, node);
                }
            }

            // outputData collects only points that still need values. Every add is guarded against
            // inputData and against itself, so its keys never overlap inputData.
            Dictionary<ulong, INN_Node> outputData = new Dictionary<ulong, INN_Node>();
            // This snapshot is taken again after BuildEdges. The ramp points that BuildEdges adds to
            // inputData therefore guide the interpolation and are part of the returned set.
            List<INN_Node> existingData = new List<INN_Node>(inputData.Values);

            // sideIndexes must hold at least one value, since First and Last throw on an empty
            // list. Their values mark the outer faces of the side grid.
            short firstSideBit = sideIndexes.First();
            short lastSideBit = sideIndexes.Last();
            // The white ramp indexes become the sample positions for every edge and gray ramp that
            // BuildEdges fills.
            ushort[] whiteRamp = whiteIndexes.Select(var => (ushort)var).ToArray();
            // BuildEdges adds spline-filled ramp nodes directly into inputData, so they count as
            // known points for everything below.
            BuildEdges(inputData, whiteRamp, targetInfo, true);
            existingData = new List<INN_Node>(inputData.Values);

            //Define the outer layer of the cube from the side indexes.
            foreach (short index_0 in sideIndexes)
            {
                foreach (short index_1 in sideIndexes)
                {
                    foreach (short index_2 in sideIndexes)
                    {
                        // Keeps a triple only when at least one channel sits on the first or last
                        // side value. Example: three side values give 27 triples, of which 26 lie
                        // on the shell and only the middle one is skipped.
                        if (index_0 == firstSideBit || index_0 == lastSideBit || index_1 == firstSideBit || index_1 == lastSideBit || index_2 == firstSideBit || index_2 == lastSideBit)
                        {
                            SignalBasedNode potentialPoint = new SignalBasedNode(index_0, index_1, index_2, targetInfo);
                            // Known points and triples already queued are skipped, so the
                            // interpolator receives each missing index once.
                            if (inputData.ContainsKey(potentialPoint.SignalIndex) || outputData.ContainsKey(potentialPoint.SignalIndex)) { continue; }
                            outputData.Add(potentialPoint.SignalIndex, potentialPoint);
                        }
                    }
                }
            }
            // The center grid is taken in full, not just its shell, but still excludes indexes
            // that are already known or queued.
            foreach (short index_0 in centerIndexes)
            {
                foreach (short index_1 in centerIndexes)
                {
                    foreach (short index_2 in centerIndexes)
                    {
                        SignalBasedNode potentialPoint = new SignalBasedNode(index_0, index_1, index_2, targetInfo);
                        if (inputData.ContainsKey(potentialPoint.SignalIndex) || outputData.ContainsKey(potentialPoint.SignalIndex)) { continue; }
                        outputData.Add(potentialPoint.SignalIndex, potentialPoint);
                    }
                }
            }
            //Solve for the points that are not already known.
            NaturalNeighborColorSpaceSpline.Interpolate(
                inputData, outputData.Values.ToList(),
                InputSpace, ValueSpace, ColorspaceLUT_IndexDirection.ViaSignal,
                CalAppPlatform.Localizer.LOC("Expanding_ProfileSize")
                );
            // The same node objects handed to Interpolate are appended here, so the result carries
            // whatever values Interpolate assigned to them. existingData and outputData have
            // disjoint keys.
            existingData.AddRange(outputData.Values);
            // The saved options are restored before the floor layer is built, so
            // BuildProfileStepDown works under the caller's own target options.
            targetInfo.TargetOptions.GamutCoordinates = priorGamut;
            targetInfo.TargetOptions.GammaFormula = priorFormaula;
            targetInfo.TargetOptions.Gamma = priorGamma;
            targetInfo.TargetOptions.MasteringMin = priorMasteringMin;
            targetInfo.TargetOptions.MasteringMax = priorMasteringMax;

            // sideIndexes sets the spacing used to place the below-black floor.
            return BuildProfileStepDown(existingData, sideIndexes, targetInfo);
        }

        /// <summary>
        /// Queues one RGB triple for interpolation unless its signal index is already known or
        /// already queued.
        /// </summary>
        private static void CheckAddTarget(TargetingInfo targetInfo, Dictionary<ulong, INN_Node> inputData, Dictionary<ulong, INN_Node> outputData, short redIndex, short greenIndex, short blueIndex)
        {
            SignalBasedNode potentialPoint = new SignalBasedNode(redIndex, greenIndex, blueIndex, targetInfo);
            //Slow to check every time, but get the check anyway.
            if (inputData.ContainsKey(potentialPoint.SignalIndex) || outputData.ContainsKey(potentialPoint.SignalIndex)) { return; }
            outputData.Add(potentialPoint.SignalIndex, potentialPoint);
        }

        /// <summary>
        /// Gathers the extreme points needed to anchor the grid; at present it returns only the
        /// eight readings from AddMaxReadings.
        /// </summary>
        private static List<INN_Node> GetRangeStops(TargetingInfo targetInfo)
        {
            List<INN_Node> returnValue = new List<INN_Node>();
            returnValue.AddRange(AddMaxReadings(targetInfo));
            return returnValue;
        }

        /// <summary>
        /// Builds eight nodes for the corners of the signal cube. Each channel is at either
        /// Peak_Value or Perc0_Value, and each node carries the matching reading stored on the log.
        /// </summary>
        private static List<INN_Node> AddMaxReadings(TargetingInfo targetInfo)
        {
            List<INN_Node> returnValue = new List<INN_Node>();
            double maxNumber = targetInfo.Peak_Value;
            double blackNumber = targetInfo.Perc0_Value;
            // All three channels at peak carry the peak (white) reading; the next six nodes are
            // red, green, blue, cyan, magenta and yellow.
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(maxNumber, maxNumber, maxNumber, targetInfo.Log.PeakReading.X, targetInfo.Log.PeakReading.Y, targetInfo.Log.PeakReading.Z, targetInfo));
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(maxNumber, blackNumber, blackNumber, targetInfo.Log.RedReading.X, targetInfo.Log.RedReading.Y, targetInfo.Log.RedReading.Z, targetInfo));
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(blackNumber, maxNumber, blackNumber, targetInfo.Log.GreenReading.X, targetInfo.Log.GreenReading.Y, targetInfo.Log.GreenReading.Z, targetInfo));
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(blackNumber, blackNumber, maxNumber, targetInfo.Log.BlueReading.X, targetInfo.Log.BlueReading.Y, targetInfo.Log.BlueReading.Z, targetInfo));
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(blackNumber, maxNumber, maxNumber, targetInfo.Log.CyanReading.X, targetInfo.Log.CyanReading.Y, targetInfo.Log.CyanReading.Z, targetInfo));
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(maxNumber, blackNumber, maxNumber, targetInfo.Log.MagentaReading.X, targetInfo.Log.MagentaReading.Y, targetInfo.Log.MagentaReading.Z, targetInfo));
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(maxNumber, maxNumber, blackNumber, targetInfo.Log.YellowReading.X, targetInfo.Log.YellowReading.Y, targetInfo.Log.YellowReading.Z, targetInfo));
            // All three channels at Perc0_Value carry the minimum (black) reading.
            returnValue.Add(ProfilesUtilities.AddRGB_basedNode(blackNumber, blackNumber, blackNumber, targetInfo.Log.MinReading.X, targetInfo.Log.MinReading.Y, targetInfo.Log.MinReading.Z, targetInfo));
            return returnValue;
        }

        /// <summary>
        /// Indexes the nodes by signal index, adds the floor layer below the darkest set point, and
        /// returns all nodes as a list.
        /// </summary>
        private static List<INN_Node> BuildProfileStepDown(List<INN_Node> outputData, IList<short> profileIndexes, TargetingInfo targetInfo)
        {
            //Build below black from the profile step down
            Dictionary<ulong, INN_Node> interpolatedLUT = new Dictionary<ulong, INN_Node>();
            foreach (INN_Node newNode in outputData)
            {
                // Dictionary.Add throws on a repeated signal index. The list built in
                // GetProfileEmulationData has unique keys because inputData and outputData never
                // share one.
                interpolatedLUT.Add(newNode.SignalIndex, newNode);
            }

            //Fill out the 0-floor
            FillOutBelowBlack(interpolatedLUT, profileIndexes, targetInfo);

            // The returned order follows the dictionary's enumeration, not signal order.
            return interpolatedLUT.Values.ToList();
        }

        /// <summary>
        /// Places a floor level below the first profile index, two grid steps lower, and prepends
        /// it to the index list for Build0Floor. profileIndexes must hold at least two ascending
        /// values. Example: indexes 16, 20, … give a floor of 16 − (20 − 16) × 2 = 8, and
        /// Build0Floor receives 8, 16, 20, ….
        /// </summary>
        public static void FillOutBelowBlack(Dictionary<ulong, INN_Node> interpolatedLUT, IList<short> profileIndexes, TargetingInfo targetInfo)
        {
            //Note any 0 crossings here.
            short zeroFloor = (short)(profileIndexes[0] - ((profileIndexes[1] - profileIndexes[0]) * 2));
            short lastZeroCross = profileIndexes[1];
            short darkestSetPoint = profileIndexes[0];
            List<short> orderedProfileIndexes = profileIndexes.ToList();
            // Build0Floor relies on the floor being element 0 of the array.
            orderedProfileIndexes.Insert(0, zeroFloor);
            short[] finalLUTPoints = orderedProfileIndexes.ToArray();
            //Take the measurments at black and lower them downward by the same percent we lowered the darkest set point.  The output should then go to black.
            //Build the cube of set points and assign the new nodes.
            //For each step down by the black step, set the new value at the new index.
            Build0Floor(interpolatedLUT, darkestSetPoint, finalLUTPoints, targetInfo);
        }

        /// <summary>
        /// Creates a node for every grid triple with at least one channel at the floor level. It
        /// copies the node that has the floor channels raised to darkestSetPoint, then lowers those
        /// channels' SignalRGB_LutPerc values by the percent gap between the two signal levels.
        /// Triples whose source node is absent are left out.
        /// </summary>
        private static void Build0Floor(Dictionary<ulong, INN_Node> interpolatedLUT, short darkestSetPoint, short[] finalLUTPoints, TargetingInfo targetInfo)
        {
            double darkestSetPointInPercent = Utility.GetPercentActualFromBit(darkestSetPoint, targetInfo.Is8Bit, false);
            double firstLinearOutputInPercemt = Utility.GetPercentActualFromBit(finalLUTPoints[0], targetInfo.Is8Bit, false);
            // The gap between the darkest set point and the floor, measured in percent as returned
            // by GetPercentActualFromBit for this bit depth.
            double dropValue = darkestSetPointInPercent - firstLinearOutputInPercemt;
            foreach (short zeroIndex in finalLUTPoints)
            {
                foreach (short zeroIndex_1 in finalLUTPoints)
                {
                    foreach (short zeroIndex_2 in finalLUTPoints)
                    {
                        // A channel counts as floor only if it equals element 0, the value
                        // inserted by FillOutBelowBlack.
                        bool index_0IsZeroFloor = (zeroIndex == finalLUTPoints[0]);
                        bool index_1IsZeroFloor = (zeroIndex_1 == finalLUTPoints[0]);
                        bool index_2IsZeroFloor = (zeroIndex_2 == finalLUTPoints[0]);
                        // A channel passes if it is the floor or lies at or above the darkest set
                        // point. This keeps out triples mixing the floor with values between floor
                        // and darkest.
                        bool index_0AboveZero = zeroIndex >= darkestSetPoint || index_0IsZeroFloor;
                        bool index_1AboveZero = zeroIndex_1 >= darkestSetPoint || index_1IsZeroFloor;
                        bool index_2AboveZero = zeroIndex_2 >= darkestSetPoint || index_2IsZeroFloor;
                        // At least one channel must be on the floor, so grid points already above
                        // black are not recreated.
                        if ((index_0IsZeroFloor || index_1IsZeroFloor || index_2IsZeroFloor)
                            && index_0AboveZero && index_1AboveZero && index_2AboveZero)
                        {
                            int numberOfShifts = 0;
                            if (index_0IsZeroFloor) { numberOfShifts++; }
                            if (index_1IsZeroFloor) { numberOfShifts++; }
                            if (index_2IsZeroFloor) { numberOfShifts++; }
                            Colorspace.EncodeRGB_Index((ushort)zeroIndex, (ushort)zeroIndex_1, (ushort)zeroIndex_2);
                            // Example with floor 8 and darkest 16: the triple (8, 20, 16) copies
                            // its values from (16, 20, 16). (8, 8, 8) copies from (16, 16, 16) and
                            // lowers all three channels.
                            short sourceIndex_0 = index_0IsZeroFloor ? darkestSetPoint : zeroIndex;
                            short sourceIndex_1 = index_1IsZeroFloor ? darkestSetPoint : zeroIndex_1;
                            short sourceIndex_2 = index_2IsZeroFloor ? darkestSetPoint : zeroIndex_2;
                            ulong sourceIndex = Colorspace.EncodeRGB_Index((ushort)sourceIndex_0, (ushort)sourceIndex_1, (ushort)sourceIndex_2);
                            // Nothing is created when the raised source point is missing from the
                            // LUT, so gaps in the grid pass through to the floor layer.
                            if (interpolatedLUT.ContainsKey(sourceIndex))
                            {
                                // Points with one, two or three channels at the floor are added.
                                if (numberOfShifts >= 1)
                                {
                                    Tuple<double, double, double> values = interpolatedLUT[sourceIndex].GetValues(ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaSignal);
                                    double val_a = values.Item1;
                                    double val_b = values.Item2;
                                    double val_c = values.Item3;
                                    // Only the channels that were moved down are lowered, and each
                                    // by the same dropValue, so the other channels keep their
                                    // source values.
                                    if (index_0IsZeroFloor) { val_a -= dropValue; }
                                    if (index_1IsZeroFloor) { val_b -= dropValue; }
                                    if (index_2IsZeroFloor) { val_c -= dropValue; }

                                    SignalBasedNode newNode = new SignalBasedNode(zeroIndex, zeroIndex_1, zeroIndex_2, targetInfo);
                                    newNode.SetValues(val_a, val_b, val_c, ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaSignal);
                                    // Add requires that the floor triple is not yet a key in the
                                    // LUT.
                                    interpolatedLUT.Add(newNode.SignalIndex, newNode);
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Count the recursive monotonicity tests that FindLowerMonotonicNode and
        /// FindHigherMonotonicNode start. They are static and are not reset by anything here.
        /// </summary>
        static int ascendingRecursionTest = 0;
        static int descengingRecusrionTest = 0;

        /// <summary>
        /// Keeps only nodes that pass both the ascending test from black and the descending test
        /// from white. Both tests run on the full rawNodes set independently. rawNodes must contain
        /// the Perc0_Bit and Peak_Bit gray nodes, since both passes and the final re-insertion
        /// index them directly.
        /// </summary>
        public static Dictionary<ulong, INN_Node> MakeMonotonic(Dictionary<ulong, INN_Node> rawNodes, TargetingInfo targetInfo, ColorspaceLUT_LookUpSpace lookupSpace)
        {
            //Test to ensure the LUT is fully Monotonic
            string removed_str = "";

            Dictionary<ulong, INN_Node> ascendingMonotonic = AscendingMonotonic(rawNodes, targetInfo, lookupSpace, ref removed_str);

            Dictionary<ulong, INN_Node> descendingMonotonic = DescendingMonotonic(rawNodes, targetInfo, lookupSpace, ref removed_str);

            Dictionary<ulong, INN_Node> monotonicLut = new Dictionary<ulong, INN_Node>();
            // The intersection of the two passes; values come from the ascending result, which
            // holds the rawNodes entries themselves.
            foreach (KeyValuePair<ulong, INN_Node> ascendingNode in ascendingMonotonic)
            {
                if (descendingMonotonic.ContainsKey(ascendingNode.Key))
                {
                    monotonicLut.Add(ascendingNode.Key, ascendingNode.Value);
                }
            }
            // Black and white are put back if either pass rejected them, so the result always
            // spans the full gray range ends.
            ulong black = Colorspace.EncodeRGB_Index(targetInfo.Perc0_Bit, targetInfo.Perc0_Bit, targetInfo.Perc0_Bit);
            if (!monotonicLut.ContainsKey(black))
            {
                monotonicLut.Add(black, rawNodes[black]);
            }
            ulong white = Colorspace.EncodeRGB_Index(targetInfo.Peak_Bit, targetInfo.Peak_Bit, targetInfo.Peak_Bit);
            if (!monotonicLut.ContainsKey(white))
            {
                monotonicLut.Add(white, rawNodes[white]);
            }

            return monotonicLut;
        }

        /// <summary>
        /// Walks rawNodes in encoded-key order and keeps each node whose every channel rises above
        /// its nearest valid lower neighbour. The black node is seeded as monotonic and serves as
        /// the root of the test.
        /// </summary>
        private static Dictionary<ulong, INN_Node> AscendingMonotonic(Dictionary<ulong, INN_Node> rawNodes, TargetingInfo targetInfo, ColorspaceLUT_LookUpSpace lookupSpace, ref string removedNodes)
        {
            Dictionary<ulong, bool> isMonotonic_ascending = new Dictionary<ulong, bool>();
            Dictionary<ulong, INN_Node> monotonicNodes = new Dictionary<ulong, INN_Node>();
            //Set black
            ulong black = Colorspace.EncodeRGB_Index(targetInfo.Perc0_Bit, targetInfo.Perc0_Bit, targetInfo.Perc0_Bit);
            // Seeding black stops the downward search on each axis at a node that is accepted
            // without testing.
            isMonotonic_ascending.Add(black, true);
            monotonicNodes.Add(black, rawNodes[black]);
            // The visiting order only decides when results are cached. A lower neighbour that has
            // not yet been visited is tested on demand by FindLowerMonotonicNode.
            foreach (KeyValuePair<ulong, INN_Node> node in rawNodes.OrderBy(node => node.Key))
            {
                if (TestMonotonicAscending(isMonotonic_ascending, rawNodes, node.Value, targetInfo.Perc0_Bit, lookupSpace))
                {
                    if (!monotonicNodes.ContainsKey(node.Key))
                    {
                        monotonicNodes.Add(node.Key, node.Value);
                    }
                }
                else
                {
                    // The rejected node is left out of the result and its signal coordinates are
                    // recorded.
                    removedNodes += string.Format("{0}, {1}, {2}\n", node.Value.SignalR, node.Value.SignalG, node.Value.SignalB);
                }
            }
            return monotonicNodes;
        }

        /// <summary>
        /// Memoized per signal index. Each channel axis is scanned downward for the nearest node
        /// that is itself monotonic. If one exists, that axis's component in lookupSpace must be
        /// strictly lower there than at this node. An axis with no such neighbour passes.
        /// </summary>
        private static bool TestMonotonicAscending(Dictionary<ulong, bool> isMonotonic, Dictionary<ulong, INN_Node> rawNodes, INN_Node node, ushort perc0_bit, ColorspaceLUT_LookUpSpace lookupSpace)
        {
            // A cached verdict is returned as is, so each node is evaluated at most once per pass.
            if (!isMonotonic.ContainsKey(node.SignalIndex))
            {
                bool r_isMonotonic = false;
                bool g_isMonotonic = false;
                bool b_isMonotonic = false;
                Tuple<double, double, double> currentValues = node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal);
                #region  //Red
                // The lambda keeps G and B fixed and varies only R, so the search walks the red
                // axis through this node.
                INN_Node r_downstream_node = FindLowerMonotonicNode(isMonotonic, rawNodes, node, (short)perc0_bit, node.SignalR, lookupSpace, (ushort newIndex) => { return Colorspace.EncodeRGB_Index(newIndex, (ushort)node.SignalG, (ushort)node.SignalB); });
                // With no valid lower node down to perc0_bit, this axis counts as monotonic.
                if (r_downstream_node == null) { r_isMonotonic = true; }
                else
                {
                    // Strict comparison: an equal value counts as a failure, so a flat step along
                    // the axis rejects the node.
                    r_isMonotonic = r_downstream_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal).Item1 < currentValues.Item1;
                }
                #endregion
                #region //Green
                INN_Node g_downstream_node = FindLowerMonotonicNode(isMonotonic, rawNodes, node, (short)perc0_bit, node.SignalG, lookupSpace, (ushort newIndex) => { return Colorspace.EncodeRGB_Index((ushort)node.SignalR, newIndex, (ushort)node.SignalB); });
                if (g_downstream_node == null) { g_isMonotonic = true; }
                else
                {
                    g_isMonotonic = g_downstream_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal).Item2 < currentValues.Item2;
                }
                #endregion
                #region //Blue
                INN_Node b_downstream_node = FindLowerMonotonicNode(isMonotonic, rawNodes, node, (short)perc0_bit, node.SignalB, lookupSpace, (ushort newIndex) => { return Colorspace.EncodeRGB_Index((ushort)node.SignalR, (ushort)node.SignalG, newIndex); });
                if (b_downstream_node == null) { b_isMonotonic = true; }
                else
                {
                    b_isMonotonic = b_downstream_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal).Item3 < currentValues.Item3;
                }
                #endregion
                // The node is valid only if all three axes pass, and the verdict is cached for
                // later lookups and recursion.
                isMonotonic.Add(node.SignalIndex, r_isMonotonic && g_isMonotonic && b_isMonotonic);
            }
            return isMonotonic[node.SignalIndex];
        }

        /// <summary>
        /// Steps down one signal code at a time from just below the node's coordinate on one axis
        /// to perc0_bit. Returns the first node that exists in rawNodes and is monotonic, or null.
        /// Example: for (64, 32, 32) on red it tries (63, 32, 32), (62, 32, 32), and so on.
        /// </summary>
        private static INN_Node FindLowerMonotonicNode(Dictionary<ulong, bool> isMonotonic, Dictionary<ulong, INN_Node> rawNodes, INN_Node node, short perc0_bit, short axisIndex, ColorspaceLUT_LookUpSpace lookupSpace, GetTestIndex updateIndex)
        {
            INN_Node downstreamNode = null;
            axisIndex--;
            // A node whose coordinate on this axis is already at or below perc0_bit gets null at
            // once.
            while (downstreamNode == null && axisIndex >= perc0_bit)
            {
                ulong downstreamIndex = updateIndex((ushort)axisIndex);
                // Signal codes with no node are skipped, so sparse grids compare with the next
                // populated level down.
                if (rawNodes.ContainsKey(downstreamIndex))
                {
                    if (!isMonotonic.ContainsKey(downstreamIndex))
                    {
                        ascendingRecursionTest++;
                        // The recursion always moves to a node with one channel strictly smaller
                        // and the other two unchanged, so it cannot loop. Its depth grows with the
                        // number of populated levels below.
                        TestMonotonicAscending(isMonotonic, rawNodes, rawNodes[downstreamIndex], (ushort)perc0_bit, lookupSpace);
                    }
                    // A non-monotonic neighbour is stepped over and the scan continues further
                    // down.
                    if (isMonotonic[downstreamIndex])
                    {
                        downstreamNode = rawNodes[downstreamIndex];
                    }
                }
                axisIndex--;
            }
            return downstreamNode;
        }

        /// <summary>
        /// Mirror of AscendingMonotonic: starts from the white node, walks keys in descending
        /// order, and keeps each node that stays below its nearest valid higher neighbour on every
        /// axis.
        /// </summary>
        private static Dictionary<ulong, INN_Node> DescendingMonotonic(Dictionary<ulong, INN_Node> rawNodes, TargetingInfo targetInfo, ColorspaceLUT_LookUpSpace lookupSpace, ref string removedNodes)
        {
            Dictionary<ulong, bool> isMonotonic_descending = new Dictionary<ulong, bool>();
            //Set white
            Dictionary<ulong, INN_Node> monotonicNodes = new Dictionary<ulong, INN_Node>();
            ulong white = Colorspace.EncodeRGB_Index(targetInfo.Peak_Bit, targetInfo.Peak_Bit, targetInfo.Peak_Bit);
            // White is seeded so upward searches end at a node accepted without testing.
            isMonotonic_descending.Add(white, true);
            monotonicNodes.Add(white, rawNodes[white]);
            foreach (KeyValuePair<ulong, INN_Node> node in rawNodes.OrderByDescending(node => node.Key).ToList())
            {
                if (TestMonotonicDescending(isMonotonic_descending, rawNodes, node.Value, targetInfo.Peak_Bit, lookupSpace))
                {
                    if (!monotonicNodes.ContainsKey(node.Key))
                    {
                        monotonicNodes.Add(node.Key, node.Value);
                    }
                }
                else
                {
                    removedNodes += string.Format("{0}, {1}, {2}\n", node.Value.SignalR, node.Value.SignalG, node.Value.SignalB);
                }
            }
            return monotonicNodes;
        }

        /// <summary>
        /// Memoized like TestMonotonicAscending, but searches upward. Each axis requires the
        /// nearest valid higher node to have a strictly greater component in lookupSpace.
        /// </summary>
        private static bool TestMonotonicDescending(Dictionary<ulong, bool> isMonotonic, Dictionary<ulong, INN_Node> rawNodes, INN_Node node, ushort peakBit, ColorspaceLUT_LookUpSpace lookupSpace)
        {
            if (!isMonotonic.ContainsKey(node.SignalIndex))
            {
                bool r_isMonotonic = false;
                bool g_isMonotonic = false;
                bool b_isMonotonic = false;
                Tuple<double, double, double> currentValues = node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal);

                #region  //Red
                // Only R varies while G and B stay fixed.
                INN_Node r_upstream_node = FindHigherMonotonicNode(isMonotonic, rawNodes, node, (short)peakBit, node.SignalR, lookupSpace, (ushort newIndex) => { return Colorspace.EncodeRGB_Index(newIndex, (ushort)node.SignalG, (ushort)node.SignalB); });
                // No valid higher node up to peakBit means this axis passes.
                if (r_upstream_node == null) { r_isMonotonic = true; }
                else
                {
                    // Strictly greater is required, so equal values at a higher signal reject the
                    // node.
                    r_isMonotonic = r_upstream_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal).Item1 > currentValues.Item1;
                }
                #endregion
                #region //Green
                INN_Node g_upstream_node = FindHigherMonotonicNode(isMonotonic, rawNodes, node, (short)peakBit, node.SignalG, lookupSpace, (ushort newIndex) => { return Colorspace.EncodeRGB_Index((ushort)node.SignalR, newIndex, (ushort)node.SignalB); });
                if (g_upstream_node == null) { g_isMonotonic = true; }
                else
                {
                    g_isMonotonic = g_upstream_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal).Item2 > currentValues.Item2;
                }
                #endregion
                #region //Blue
                INN_Node b_upstream_node = FindHigherMonotonicNode(isMonotonic, rawNodes, node, (short)peakBit, node.SignalB, lookupSpace, (ushort newIndex) => { return Colorspace.EncodeRGB_Index((ushort)node.SignalR, (ushort)node.SignalG, newIndex); });
                if (b_upstream_node == null) { b_isMonotonic = true; }
                else
                {
                    b_isMonotonic = b_upstream_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal).Item3 > currentValues.Item3;
                }
                #endregion
                // All three axes must pass, and the verdict is cached.
                isMonotonic.Add(node.SignalIndex, r_isMonotonic && g_isMonotonic && b_isMonotonic);
            }
            return isMonotonic[node.SignalIndex];
        }

        /// <summary>
        /// Steps up one code at a time from just above the node's coordinate to peakBit and returns
        /// the first existing monotonic node, or null.
        /// </summary>
        private static INN_Node FindHigherMonotonicNode(Dictionary<ulong, bool> isMonotonic, Dictionary<ulong, INN_Node> rawNodes, INN_Node node, short peakBit, short axisIndex, ColorspaceLUT_LookUpSpace lookupSpace, GetTestIndex updateIndex)
        {
            INN_Node upstreamNode = null;
            axisIndex++;
            while (upstreamNode == null && axisIndex <= peakBit)
            {
                ulong newIndex = updateIndex((ushort)axisIndex);
                if (rawNodes.ContainsKey(newIndex))
                {
                    if (!isMonotonic.ContainsKey(newIndex))
                    {
                        descengingRecusrionTest++;
                        // Recursion moves to a strictly higher coordinate on a single axis, so it
                        // ends at peakBit or at the seeded white node.
                        TestMonotonicDescending(isMonotonic, rawNodes, rawNodes[newIndex], (ushort)peakBit, lookupSpace);
                    }
                    // Non-monotonic nodes are stepped over and the search continues upward.
                    if (isMonotonic[newIndex])
                    {
                        upstreamNode = rawNodes[newIndex];
                    }
                }
                axisIndex++;
            }
            return upstreamNode;
        }

        /// <summary>
        /// Maps a new coordinate on the axis being scanned to a full encoded index, keeping the
        /// node's other two channels.
        /// </summary>
        private delegate ulong GetTestIndex(ushort newIndex);
        
        /// <summary>
        /// Fills the cube's twelve edges and, when fillWhite is set, four gray diagonals by 1-D
        /// spline interpolation through the nodes already on each line. New nodes go straight into
        /// lut at the LuminancePoints positions at or above black. Existing entries are never
        /// replaced.
        /// </summary>
        private static void BuildEdges(Dictionary<ulong, INN_Node> lut, ushort[] LuminancePoints, TargetingInfo description, bool fillWhite)
        {
            ushort blackLevel = description.Perc0_Bit;
            ushort maxLevel = description.Peak_Bit;
            // Only ramp positions at or above the black bit are filled, so nothing is generated
            // below Perc0_Bit here.
            List<ushort> edgeFill_toBlack = LuminancePoints.Where(index => blackLevel <= index).ToList();
            List<ushort> edgeFill_toPeak = new List<ushort>();
            for(ushort x = blackLevel; x <= maxLevel; x++)
            {
                edgeFill_toPeak.Add(x);
            }
            //Where G & B are both 0, interpolate the black to white direction:
            var xRamp   = lut.Values.Where(point => point.SignalB == blackLevel && point.SignalG == blackLevel).OrderBy(point => point.SignalR);
            //Where R & B are both 0, interpolate the black to white direction:
            var yRamp   = lut.Values.Where(point => point.SignalB == blackLevel && point.SignalR == blackLevel).OrderBy(point => point.SignalG);
            //Where R & G are both 0, interpolate the black to white direction:
            var zRamp   = lut.Values.Where(point => point.SignalR == blackLevel && point.SignalG == blackLevel).OrderBy(point => point.SignalB);
            //Where B is 0 & R is 1023, interpolate the black to white direction on G
            var minYRamp = lut.Values.Where(point => point.SignalR == maxLevel && point.SignalB == blackLevel).OrderBy(point => point.SignalG);
            //Where G is 0 & R is 1023, interpolate the black to white direction on Z
            var minZRamp = lut.Values.Where(point => point.SignalR == maxLevel && point.SignalG == blackLevel).OrderBy(point => point.SignalB);
            //Where B is 0 & G is 1023, interpolate the black to white direction on R
            var minXRamp = lut.Values.Where(point => point.SignalG == maxLevel && point.SignalB == blackLevel).OrderBy(point => point.SignalR);
            //Where R is 0 & G is 1023, interpolate the black to white direction on B
            var minZRamp_gman = lut.Values.Where(point => point.SignalG == maxLevel && point.SignalR == blackLevel).OrderBy(point => point.SignalB);
            //Where R is 0 & B is 1023, interpolate the black to white direction on G
            var zMinRamp = lut.Values.Where(point => point.SignalB == maxLevel && point.SignalR == blackLevel).OrderBy(point => point.SignalG);
            //Where G is 0 & B is 1023, interpolate the black to white direction on R
            var zMinRamp_R = lut.Values.Where(point => point.SignalB == maxLevel && point.SignalG == blackLevel).OrderBy(point => point.SignalR);
            //Where B and G are 1023, interpolate the black to white direction on R
            var yMinRamp = lut.Values.Where(point => point.SignalB == maxLevel && point.SignalG == maxLevel).OrderBy(point => point.SignalR);
            //Where B and R are 1023, interpolate the black to white direction on G
            var xzMinRamp = lut.Values.Where(point => point.SignalB == maxLevel && point.SignalR == maxLevel).OrderBy(point => point.SignalG);
            //Where R and G are 1023, interpolate the black to white direction on B
            var zyMinRamp = lut.Values.Where(point => point.SignalR == maxLevel && point.SignalG == maxLevel).OrderBy(point => point.SignalB);
            //When R, G and B are all equal
            var grayRamp = lut.Values.Where(point => point.SignalB == point.SignalG && point.SignalG == point.SignalR).OrderBy(point => point.SignalB);
            //When B is constant equal to G and 0 on R
            var grayYRamp = lut.Values.Where(point => point.SignalB == point.SignalG && point.SignalR == blackLevel).OrderBy(point => point.SignalB);
            //When B is constant equal to R and 0 on G
            var grayXRamp = lut.Values.Where(point => point.SignalB == point.SignalR && point.SignalG == blackLevel).OrderBy(point => point.SignalR);
            //When R is constant equal to G and 0 on B
            var graZRamp = lut.Values.Where(point => point.SignalR == point.SignalG && point.SignalB == blackLevel).OrderBy(point => point.SignalG);

            // The ramp queries above are deferred LINQ queries. Each one reads lut only when
            // FillOutRamp lists it, so later ramps also see nodes added by earlier calls.
            ColorspaceLUT_LookUpSpace interpolationSpace = ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc;
            // With fewer than eight nodes, the cube corners cannot all be present, so no edge is
            // filled.
            if (lut.Count < 8) { return; }
            // Gray ramps run first. Their new nodes can then appear in the edge queries evaluated
            // after them.
            if (fillWhite)
            {
                //Now with the gray ramps.
                FillOutRamp(lut, grayRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, index, index); }, true, true, true, description, interpolationSpace);
                // R held at black while G and B rise together, which is the gray diagonal of one
                // face.
                FillOutRamp(lut, grayYRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalG; }, (ushort index) => { return Colorspace.EncodeRGB_Index(blackLevel, index, index); }, false, true, true, description, interpolationSpace);
                FillOutRamp(lut, grayXRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, blackLevel, index); }, true, false, true, description, interpolationSpace);
                FillOutRamp(lut, graZRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, index, blackLevel); }, true, true, false, description, interpolationSpace);
            }
            //Now adding the edges from black.
            FillOutRamp(lut, xRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, blackLevel, blackLevel); }, true, false, false, description, interpolationSpace);
            FillOutRamp(lut, yRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalG; }, (ushort index) => { return Colorspace.EncodeRGB_Index(blackLevel, index, blackLevel); }, false, true, false, description, interpolationSpace);
            FillOutRamp(lut, zRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalB; }, (ushort index) => { return Colorspace.EncodeRGB_Index(blackLevel, blackLevel, index); }, false, false, true, description, interpolationSpace);
            //The edges with one channel at peak.
            FillOutRamp(lut, minYRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalG; }, (ushort index) => { return Colorspace.EncodeRGB_Index(maxLevel, index, blackLevel); }, false, true, false, description, interpolationSpace);
            FillOutRamp(lut, minZRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalB; }, (ushort index) => { return Colorspace.EncodeRGB_Index(maxLevel, blackLevel, index); }, false, false, true, description, interpolationSpace);
            FillOutRamp(lut, minXRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, maxLevel, blackLevel); }, true, false, false, description, interpolationSpace);
            FillOutRamp(lut, minZRamp_gman, edgeFill_toBlack, (INN_Node point) => { return point.SignalB; }, (ushort index) => { return Colorspace.EncodeRGB_Index(blackLevel, maxLevel, index); }, false, false, true, description, interpolationSpace);
            FillOutRamp(lut, zMinRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalG; }, (ushort index) => { return Colorspace.EncodeRGB_Index(blackLevel, index, maxLevel); }, false, true, false, description, interpolationSpace);
            FillOutRamp(lut, zMinRamp_R, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, blackLevel, maxLevel); }, true, false, false, description, interpolationSpace);
            //The edges with two channels at peak.
            FillOutRamp(lut, yMinRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalR; }, (ushort index) => { return Colorspace.EncodeRGB_Index(index, maxLevel, maxLevel); }, true, false, false, description, interpolationSpace);
            FillOutRamp(lut, xzMinRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalG; }, (ushort index) => { return Colorspace.EncodeRGB_Index(maxLevel, index, maxLevel); }, false, true, false, description, interpolationSpace);
            FillOutRamp(lut, zyMinRamp, edgeFill_toBlack, (INN_Node point) => { return point.SignalB; }, (ushort index) => { return Colorspace.EncodeRGB_Index(maxLevel, maxLevel, index); }, false, false, true, description, interpolationSpace);
        }

        /// <summary>
        /// Reads the three SignalRGB_LutPerc components of every node on one ramp against the ramp
        /// coordinate given by indexVal. It builds one interpolator per channel through
        /// Splines.SetupRampWithAnchors, anchored at Perc0_Bit and Perc0_Value, and evaluates them
        /// at every interpolation point. The red, green and blue flags tell the setup which
        /// channels rise along the ramp and which stay constant.
        /// </summary>
        private static void FillOutRamp(Dictionary<ulong, INN_Node> interpolatedLut, IEnumerable<INN_Node> ramp, List<ushort> interpolationPoints, Func<INN_Node, double> indexVal, Func<ushort, ulong> GetColorspaceIndex, bool redIsRamp, bool greenIsRamp, bool blueIsRamp, TargetingInfo description, ColorspaceLUT_LookUpSpace lookupSpace)
        {
            // The deferred ramp query runs here, against the LUT as it stands at this call.
            List<INN_Node> corePoints = ramp.ToList();
            List<double> allIndexes = new List<double>();
            List<double> redVals = new List<double>();
            List<double> greenVals = new List<double>();
            List<double> blueVals = new List<double>();
            foreach (INN_Node raw_node in corePoints)
            {
                // Sample positions are raw signal codes on the ramp axis, matching the ushort
                // codes evaluated below.
                allIndexes.Add(indexVal(raw_node));
                Tuple<double, double, double> values = raw_node.GetValues(lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal);
                redVals.Add(values.Item1);
                greenVals.Add(values.Item2);
                blueVals.Add(values.Item3);
            }
            //Define the local space for the surface
            //The edges are defined in Node Percent, not % Actual.
            List<double> red = new List<double>(redVals);
            List<double> green = new List<double>(greenVals);
            List<double> blue = new List<double>(blueVals);
            IInterpolation red_edge_interpolator, green_edge_interpolator, blue_edge_interpolator;
            Splines.SetupRampWithAnchors(allIndexes, red, green, blue, redIsRamp, greenIsRamp, blueIsRamp, description.Perc0_Bit, description.Perc0_Value, out red_edge_interpolator, out green_edge_interpolator, out blue_edge_interpolator);

            foreach (ushort inputIndex in interpolationPoints)
            {
                // Encoding then decoding yields the full three-channel coordinate for this ramp
                // position, including the fixed channels.
                Colorspace.DecodeIndexRGB(GetColorspaceIndex(inputIndex), out ushort xIndex, out ushort yIndex, out ushort zIndex);
                // Each interpolator is evaluated at the ramp coordinate, not at a percent value.
                double read_red = red_edge_interpolator.Interpolate(inputIndex);
                double read_green = green_edge_interpolator.Interpolate(inputIndex);
                double read_blue = blue_edge_interpolator.Interpolate(inputIndex);
                SignalBasedNode newNode = new SignalBasedNode((short)xIndex, (short)yIndex, (short)zIndex, description);
                newNode.SetValues(read_red, read_green, read_blue, lookupSpace, ColorspaceLUT_IndexDirection.ViaSignal);
                // Serializes the insert with any other code that locks the same dictionary.
                lock (interpolatedLut)
                {
                    // Existing nodes, measured ones included, take priority; an interpolated value
                    // is stored only where the index is empty.
                    if (!interpolatedLut.ContainsKey(newNode.SignalIndex))
                    {
                        interpolatedLut.Add(newNode.SignalIndex, newNode);
                    }
                }
            }
        }

        /// <summary>
        /// For a rising channel, finds the first sample above Perc0_Value and draws a line through
        /// it and the next sample. Earlier samples are lowered onto that line where it lies below
        /// them. When no index 0 exists, the line's value at 0 is prepended. Example with indexes
        /// 16, 20, 24, 28, values 0.5, 0.6, 1.0, 1.4 and Perc0_Value 0.5: the slope is 0.1, the
        /// intercept −1.4, the value at 16 becomes 0.2, and −1.4 is prepended at index 0.
        /// </summary>
        private static List<double> TrimBottomOuttedIndexes(List<double> allIndexes, List<double> currentVals, bool isRamp, TargetingInfo description)
        {
            List<double> new_Indexes = new List<double>(allIndexes);
            if (isRamp)
            {
                //Find the first index above black
                double zeroCrossPoint = double.NaN;
                double correctedCrossPoint = double.NaN;
                int zeroCrossIndex = -1;
                for (int rsp = 0; rsp < allIndexes.Count; rsp++)
                {
                    // Values at or below the black level count as bottomed out.
                    if (currentVals[rsp] > description.Perc0_Value)
                    {
                        zeroCrossIndex = rsp;
                        zeroCrossPoint = allIndexes[rsp];
                        correctedCrossPoint = currentVals[rsp];
                        break;
                    }
                }
                // A line needs a following sample, so nothing changes if no value rises above
                // black or if only the last one does.
                if (zeroCrossIndex != -1 && zeroCrossIndex < allIndexes.Count - 1)
                {
                    double betterSlopePoint = allIndexes[zeroCrossIndex + 1];
                    double betterCorrectPoint = currentVals[zeroCrossIndex + 1];
                    double correctedSlope = (betterCorrectPoint - correctedCrossPoint) / (betterSlopePoint - zeroCrossPoint);
                    double correctedYIntercept = betterCorrectPoint - (correctedSlope * betterSlopePoint);
                    for (int rsp = 0; rsp < zeroCrossIndex; rsp++)
                    {
                        double correctedPoint = correctedSlope * allIndexes[rsp] + correctedYIntercept;
                        // Samples are only lowered, never raised, so bottomed-out points follow
                        // the slope of the first rising segment.
                        if (correctedPoint < currentVals[rsp])
                        {
                            currentVals[rsp] = correctedPoint;
                        }
                    }
                    // currentVals is changed in place, but the new index goes only into the
                    // returned copy. Callers must pair currentVals with the returned list, not
                    // with allIndexes.
                    if (!new_Indexes.Contains(0))
                    {
                        currentVals.Insert(0, correctedYIntercept);
                        new_Indexes.Insert(0, 0);
                    }
                }
            }
            return new_Indexes;
        }
        /// <summary>
        /// Appends one anchor 10% beyond the last index. Each channel is extrapolated along the
        /// straight line from (Perc0_Bit, Perc0_Value) through the last sample. Example with last
        /// index 940, Perc0_Bit 64, Perc0_Value 0 and red 100: the new index is 1034, the scale is
        /// 970 / 876 ≈ 1.107 and red becomes about 110.7.
        /// </summary>
        private static void SetHighAnchors(List<double> existingIndexes, List<double> redVals, List<double> greenVals, List<double> blueVals, TargetingInfo description)
        {
            if(existingIndexes.Count > 0)
            {
                double lastIndex = existingIndexes.Last();
                // Rounded and cast to ushort, so the anchor index is a whole signal code.
                ushort indexMax = (ushort)Math.Round(lastIndex * 1.1);
                double red = redVals.Last();
                double green = greenVals.Last();
                double blue = blueVals.Last();
                double scale = (indexMax - description.Perc0_Bit) / (lastIndex - description.Perc0_Bit);
                double red_2 = ((red - description.Perc0_Value) * scale) + description.Perc0_Value;
                double green_2 = ((green - description.Perc0_Value) * scale) + description.Perc0_Value;
                double blue_2 = ((blue - description.Perc0_Value) * scale) + description.Perc0_Value;
                existingIndexes.Add(indexMax);
                redVals.Add(red_2);
                greenVals.Add(green_2);
                blueVals.Add(blue_2);
            }
        }

        /// <summary>
        /// Prepends up to two points so a spline has support at and below index 0. A point at 0 is
        /// added if missing: rising channels get 0 when black-rooted, or otherwise their first
        /// value minus the first index's percent; constant channels repeat their first value. A
        /// mirrored point at minus the first positive index follows. Example, black-rooted with
        /// indexes 64, 128 and red 2, 10: indexes become −64, 0, 64, 128 and red becomes −2, 0, 2,
        /// 10.
        /// </summary>
        private static void SetLowAnchors(List<double> existingIndexes, List<double> redVals, bool redIsRamp, List<double> greenVals, bool greenIsRamp, List<double> blueVals, bool blueIsRamp, bool isBlackRooted, TargetingInfo description)
        {
            if(existingIndexes.Count > 0)
            {
                {
                    if (!existingIndexes.Contains(0))
                    {
                        // The first index converted to percent for this bit depth; it is the
                        // amount a rising channel drops from its first value when not
                        // black-rooted.
                        double diffUnit_x = Utility.GetPercentActualFromBit((int)existingIndexes[0], description.Is8Bit, false);
                        existingIndexes.Insert(0, 0);
                        if (redIsRamp)
                        {
                            if (isBlackRooted)
                            {
                                redVals.Insert(0, 0f);
                            }
                            else
                            {
                                redVals.Insert(0, redVals[0] - diffUnit_x);
                            }
                        }
                        else { redVals.Insert(0, redVals[0]); }
                        if (greenIsRamp)
                        {
                            if (isBlackRooted)
                            {
                                greenVals.Insert(0, 0f);
                            }
                            else
                            {
                                greenVals.Insert(0, greenVals[0] - diffUnit_x);
                            }
                        }
                        else { greenVals.Insert(0, greenVals[0]); }
                        if (blueIsRamp)
                        {
                            if (isBlackRooted)
                            {
                                blueVals.Insert(0, 0f);
                            }
                            else
                            {
                                blueVals.Insert(0, blueVals[0] - diffUnit_x);
                            }
                        }
                        else { blueVals.Insert(0, blueVals[0]); }
                    }
                    // The right-hand expression is evaluated before the insert, so
                    // existingIndexes[1] is the first point after index 0. Rising channels are
                    // reflected through the origin; constant channels repeat their value.
                    existingIndexes.Insert(0, -existingIndexes[1]);
                    if (redIsRamp) { redVals.Insert(0, -redVals[1]); }
                    else { redVals.Insert(0, redVals[0]); }
                    if (greenIsRamp) { greenVals.Insert(0, -greenVals[1]); }
                    else { greenVals.Insert(0, greenVals[0]); }
                    if (blueIsRamp) { blueVals.Insert(0, -blueVals[1]); }
                    else { blueVals.Insert(0, blueVals[0]); }
                }
            }
            
        }
        /// <summary>
        /// Builds six nodes for the ProPhoto primaries and secondaries at the log's measured peak
        /// luminance. Each colour is converted to RGB in the display's native gamut and normalized
        /// by the Peak_Value to Perc100_Value ratio. It is then converted back to XYZ and scaled to
        /// signal values between Perc0_Value and Peak_Value. No white or black node is included.
        /// </summary>
        private static List<INN_Node> BuildProPhotoTop(TargetingInfo targetInfo)
        {
            // The peak reading's Y sets the absolute luminance that every ProPhoto colour's Yn
            // scales.
            double peakValue = targetInfo.Log.PeakReading.Y;
            CalGamut proPhoto = CalGamut.GetProPhoto();
            XYZ XYZ_red = Formulas.XZ(proPhoto.Red.x, proPhoto.Red.y, proPhoto.Red.Yn * peakValue);
            XYZ XYZ_green = Formulas.XZ(proPhoto.Green.x, proPhoto.Green.y, proPhoto.Green.Yn * peakValue);
            XYZ XYZ_blue = Formulas.XZ(proPhoto.Blue.x, proPhoto.Blue.y, proPhoto.Blue.Yn * peakValue);
            XYZ XYZ_cyan = Formulas.XZ(proPhoto.Cyan.x, proPhoto.Cyan.y, proPhoto.Cyan.Yn * peakValue);
            XYZ XYZ_magneta = Formulas.XZ(proPhoto.Magenta.x, proPhoto.Magenta.y, proPhoto.Magenta.Yn * peakValue);
            XYZ XYZ_yellow = Formulas.XZ(proPhoto.Yellow.x, proPhoto.Yellow.y, proPhoto.Yellow.Yn * peakValue);
            // The same native-gamut conversion and normalization ratio apply to all six colours,
            // so their signal positions stay consistent with one another.
            LinearRGB LinRed = RetargetLutManager.NormalizeRGB(Formulas.XYZtoRGB_(new XnYnZn(XYZ_red, peakValue), targetInfo.DisplayNativeGamut), targetInfo.Peak_Value / targetInfo.Perc100_Value);
            LinearRGB LinGreen = RetargetLutManager.NormalizeRGB(Formulas.XYZtoRGB_(new XnYnZn(XYZ_green, peakValue), targetInfo.DisplayNativeGamut), targetInfo.Peak_Value / targetInfo.Perc100_Value);
            LinearRGB LinBlue = RetargetLutManager.NormalizeRGB(Formulas.XYZtoRGB_(new XnYnZn(XYZ_blue, peakValue), targetInfo.DisplayNativeGamut), targetInfo.Peak_Value / targetInfo.Perc100_Value);
            LinearRGB LinCyan = RetargetLutManager.NormalizeRGB(Formulas.XYZtoRGB_(new XnYnZn(XYZ_cyan, peakValue), targetInfo.DisplayNativeGamut), targetInfo.Peak_Value / targetInfo.Perc100_Value);
            LinearRGB LinMagneta = RetargetLutManager.NormalizeRGB(Formulas.XYZtoRGB_(new XnYnZn(XYZ_magneta, peakValue), targetInfo.DisplayNativeGamut), targetInfo.Peak_Value / targetInfo.Perc100_Value);
            LinearRGB LinYellow = RetargetLutManager.NormalizeRGB(Formulas.XYZtoRGB_(new XnYnZn(XYZ_yellow, peakValue), targetInfo.DisplayNativeGamut), targetInfo.Peak_Value / targetInfo.Perc100_Value);
            // The stored XYZ comes from the normalized RGB, so it differs from the ProPhoto target
            // whenever NormalizeRGB changes the RGB.
            XYZ_red = new XYZ(Formulas.RGBtoXYZ_(LinRed, targetInfo.DisplayNativeGamut, peakValue), peakValue);
            XYZ_green = new XYZ(Formulas.RGBtoXYZ_(LinGreen, targetInfo.DisplayNativeGamut, peakValue), peakValue);
            XYZ_blue = new XYZ(Formulas.RGBtoXYZ_(LinBlue, targetInfo.DisplayNativeGamut, peakValue), peakValue);
            XYZ_cyan = new XYZ(Formulas.RGBtoXYZ_(LinCyan, targetInfo.DisplayNativeGamut, peakValue), peakValue);
            XYZ_magneta = new XYZ(Formulas.RGBtoXYZ_(LinMagneta, targetInfo.DisplayNativeGamut, peakValue), peakValue);
            XYZ_yellow = new XYZ(Formulas.RGBtoXYZ_(LinYellow, targetInfo.DisplayNativeGamut, peakValue), peakValue);

            //These should be the signal values that will actually deliver this light.
            Tuple<double, double, double> DacRed = RetargetLutManager.ScaleLinearToLUT(LinRed, targetInfo.Perc0_Value, targetInfo.Peak_Value);
            Tuple<double, double, double> DacGreen = RetargetLutManager.ScaleLinearToLUT(LinGreen, targetInfo.Perc0_Value, targetInfo.Peak_Value);
            Tuple<double, double, double> DacBlue = RetargetLutManager.ScaleLinearToLUT(LinBlue, targetInfo.Perc0_Value, targetInfo.Peak_Value);
            Tuple<double, double, double> DacCyan = RetargetLutManager.ScaleLinearToLUT(LinCyan, targetInfo.Perc0_Value, targetInfo.Peak_Value);
            Tuple<double, double, double> DacMagneta = RetargetLutManager.ScaleLinearToLUT(LinMagneta, targetInfo.Perc0_Value, targetInfo.Peak_Value);
            Tuple<double, double, double> DacYellow = RetargetLutManager.ScaleLinearToLUT(LinYellow, targetInfo.Perc0_Value, targetInfo.Peak_Value);
            // Nodes are placed at the fractional signal coordinates from ScaleLinearToLUT and
            // carry the XYZ recomputed above.
            SignalBasedNode Red = new SignalBasedNode(DacRed.Item1, DacRed.Item2, DacRed.Item3, targetInfo);
            Red.SetValues(XYZ_red.X, XYZ_red.Y, XYZ_red.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

            SignalBasedNode Green = new SignalBasedNode(DacGreen.Item1, DacGreen.Item2, DacGreen.Item3, targetInfo);
            Green.SetValues(XYZ_green.X, XYZ_green.Y, XYZ_green.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

            SignalBasedNode Blue = new SignalBasedNode(DacBlue.Item1, DacBlue.Item2, DacBlue.Item3, targetInfo);
            Blue.SetValues(XYZ_blue.X, XYZ_blue.Y, XYZ_blue.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

            SignalBasedNode Cyan = new SignalBasedNode(DacCyan.Item1, DacCyan.Item2, DacCyan.Item3, targetInfo);
            Cyan.SetValues(XYZ_cyan.X, XYZ_cyan.Y, XYZ_cyan.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

            SignalBasedNode Magneta = new SignalBasedNode(DacMagneta.Item1, DacMagneta.Item2, DacMagneta.Item3, targetInfo);
            Magneta.SetValues(XYZ_magneta.X, XYZ_magneta.Y, XYZ_magneta.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

            SignalBasedNode Yellow = new SignalBasedNode(DacYellow.Item1, DacYellow.Item2, DacYellow.Item3, targetInfo);
            Yellow.SetValues(XYZ_yellow.X, XYZ_yellow.Y, XYZ_yellow.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

            // Returned in red, green, blue, cyan, magenta, yellow order.
            return new List<INN_Node>() { Red, Green, Blue, Cyan, Magneta, Yellow };
        }
    }
}
