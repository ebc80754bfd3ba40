/*
 * Turns display characterization measurements and a colour/gamma target into the RGB values of a
 * 3D control LUT. SetAutoCubeRangeForProfile chooses the grid levels of a virtual cube from the
 * hardware levels and the target's black and white bits. BuildVirtualLut sorts the measured points
 * into ramps and cube faces and has TargetingInfo generate target nodes. It then interpolates the
 * measurements onto those targets through NaturalNeighborColorSpaceSpline, raises channels that
 * fall below black, rescales the results against the cube's top vertex and writes them into the
 * cube. Unset vertices between black and the lower target bound are filled last by interpolating
 * along rays from the black vertex, and the static look-up space fields are shared state read on
 * every BuildVirtualLut call.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Cal.CalIO
{
    /// <summary>
    /// This class handles all of the virtual cube methods to match changed targets with live hardware settings of the display and graphics card
    /// </summary>
    public static class RetargetLutManager
    {
        /// <summary>
        /// Look-up spaces handed to the interpolation in BuildVirtualLut: InputSpace as the input
        /// space and ValueSpace as the value space, unless the target asks to adjust black to
        /// target.
        /// </summary>
        public static ColorspaceLUT_LookUpSpace InputSpace = ColorspaceLUT_LookUpSpace.Lab;
        public static ColorspaceLUT_LookUpSpace ValueSpace = ColorspaceLUT_LookUpSpace.PQ_RGB;
        // Experimental Section
        public static ColorspaceLUT_LookUpSpace BL_AdjustInputSpace = ColorspaceLUT_LookUpSpace.Lab;
        /// <summary>
        /// This field and BL_AdjustInputSpace replace InputSpace/ValueSpace when
        /// TargetOptions.AdjustBlackToTarget is set; with the defaults shown both pairs are Lab and
        /// PQ_RGB, so the switch only changes results if one of these static fields is reassigned.
        /// </summary>
        public static ColorspaceLUT_LookUpSpace BL_AdjustValueSpace = ColorspaceLUT_LookUpSpace.PQ_RGB;
        public static int AllAbove = 0;
        public static int AllBelow = 0;
        public static int BoundTriangle = 0;

        /// <summary>
        /// Fills in intermediate points to the virtual cube to ensure a solid retargeting from the current live hardware settings
        /// </summary>
        /// <passparam name="virtualCube">The virtual cube build from the characterization data that will have the target-matrix evaluation</passparam>
        /// <passparam name="displayTarget">The color/gamma target information</passparam>
        /// <passparam name="hardwareLevels">The set of hardware values that represent the actual hardware response</passparam>
        public static void SetAutoCubeRangeForProfile(CubeLUT_Control_Virtual virtualCube, TargetingInfo displayTarget, ushort[] hardwareLevels)
        {
            // Restrict the lut points to a maximum of 33 points by converting down the hardware LUT
            if (hardwareLevels.Length > 33)
            {
                // HalveDensity is applied once, only when more than 33 levels arrive; the count it
                // returns is not checked again here.
                hardwareLevels = DisplayHardwareResponse.HalveDensity(hardwareLevels);
            }

            #region Resizing the Control Cube

            // Black starts at the target's 0% bit, the starting white is the target peak bit
            // capped at the highest hardware level, and the final white is the target's 100% bit.
            ushort init_BlackPerc = displayTarget.Perc0_Bit;
            ushort init_WhitePerc = Math.Min(displayTarget.Peak_Bit, hardwareLevels.Max());
            ushort final_WhitePerc = displayTarget.Perc100_Bit;
            // With absolute gamma the final white comes from GetPeakTargetBit and the starting
            // white is the top hardware level, no longer capped by Peak_Bit.
            if (displayTarget.IsAbsoluteGamma)
            {
                final_WhitePerc = displayTarget.GetPeakTargetBit();
                init_WhitePerc = hardwareLevels.Max();
            }

            // Need to adjust the bit depth of the virtual cube if the target is a different bit depth
            bool is8Bit_Virtual = virtualCube.Is8Bit;
            bool is8Bit_Target = displayTarget.Is8Bit;
            // Bring the three bounds into the virtual cube's bit depth: an 8-bit target on a
            // 10-bit cube goes through Shift_8Bit_To_10Bit, a 10-bit target on an 8-bit cube drops
            // two bits (1020 >> 2 = 255), and equal depths leave the values unchanged.
            if (is8Bit_Target && !is8Bit_Virtual)
            {
                init_BlackPerc = Utility.Shift_8Bit_To_10Bit(init_BlackPerc);
                init_WhitePerc = Utility.Shift_8Bit_To_10Bit(init_WhitePerc);
                final_WhitePerc = Utility.Shift_8Bit_To_10Bit(final_WhitePerc);
            }
            else if (!is8Bit_Target && is8Bit_Virtual)
            {
                init_BlackPerc >>= 2;
                init_WhitePerc >>= 2;
                final_WhitePerc >>= 2;
            }

            // Grid levels used for both index arrays of the cube; entries keep their order of
            // insertion and the list is not sorted.
            List<ushort> AvailableIndexes = new List<ushort>();
            // Black is put first here only when it is missing from the hardware levels; otherwise
            // the loop below adds it at its hardware position.
            if (!hardwareLevels.Contains(init_BlackPerc))
            {
                AvailableIndexes.Add(init_BlackPerc);
            }
            // expand density and remove upper range items that wouldn't change the results
            foreach (ushort hardwareValue in hardwareLevels)    
            {
                // Only hardware levels inside [black, starting white] become grid levels, so
                // levels above the starting white are left out; a level repeated in hardwareLevels
                // is repeated here too.
                if (hardwareValue >= init_BlackPerc && hardwareValue <= init_WhitePerc)
                {
                    AvailableIndexes.Add(hardwareValue);
                }
            }
            // Final and starting white are appended at the end when missing, so these last entries
            // can be lower than earlier ones, for example when the final white lies below the
            // starting white.
            if (!AvailableIndexes.Contains(final_WhitePerc))
            {
                AvailableIndexes.Add(final_WhitePerc);
            }
            if (!AvailableIndexes.Contains(init_WhitePerc))
            {
                AvailableIndexes.Add(init_WhitePerc);
            }
            // Fill in the rest of the convert range
            List<ulong> lutCommands = new List<ulong>();
            for (ushort i = 0; i < AvailableIndexes.Count; i++)
            {
                for (ushort j = 0; j < AvailableIndexes.Count; j++)
                {
                    for (ushort k = 0; k < AvailableIndexes.Count; k++)
                    {
                        ulong lutKey = Colorspace.EncodeRGB_Index(AvailableIndexes[i], AvailableIndexes[j], AvailableIndexes[k]);
                        lutCommands.Add(lutKey);
                    }
                }
            }
            // The same level list is passed as both index arrays to InitPoints, together with the
            // target's video-levels flag.
            virtualCube.InitPoints(AvailableIndexes.ToArray(), AvailableIndexes.ToArray(), displayTarget.IsVideoLevels);
            // Adds one neutral (R = G = B) point halfway between each pair of neighbouring list
            // entries, n - 1 points for n entries; Math.Round rounds half to even, so 64 and 129
            // give 96.5, which becomes 96.
            for (int i = 0; i < AvailableIndexes.Count - 1; i++)
            {
                ushort index = (ushort)Math.Round((AvailableIndexes[i] + AvailableIndexes[i + 1]) / 2d);
                ulong lutKey = Colorspace.EncodeRGB_Index(index, index, index);
                virtualCube.AddPoint(lutKey, false);
            }

            #endregion
        }

        /// <summary>
        /// Does the color correction matrix adjust for the CVML to match the target
        /// </summary>
        /// <passparam name="DisplayData">The characterization information</passparam>
        /// <passparam name="outputCube">The control cube to fill with the adjusted points</passparam>
        /// <passparam name="targetOptions">The current target options</passparam>
        /// <passparam name="mode">The desired targeting mode to use</passparam>
        /// <passparam name="io_message">The display message during the process</passparam>
        public static void BuildVirtualLut(DisplayCharacterization DisplayData, CubeLUT_Control outputCube, IOptions targetOptions, TargetingMode mode, string io_message)
        {
            // Calls the full overload and discards the gamut and black coordinates it returns.
            XnYnZn_xy redTarget, greenTarget, blueTarget, peak, min;
            BuildVirtualLut(DisplayData, outputCube, targetOptions, mode, io_message, out redTarget, out greenTarget, out blueTarget, out peak, out min);
        }

        /// <summary>
        /// The out parameters return the red, green and blue target coordinates (which
        /// GenerateTargets may replace), the white target, and the measured black normalised by the
        /// peak's Y.
        /// </summary>
        public static void BuildVirtualLut(DisplayCharacterization DisplayData, CubeLUT_Control outputCube, IOptions targetOptions, TargetingMode mode, string io_message, out XnYnZn_xy redTarget, out XnYnZn_xy greenTarget, out XnYnZn_xy blueTarget, out XnYnZn_xy peak, out XnYnZn_xy min)
        {
			// Init some variables
            ushort minNN_Target;
            ushort maxNN_Target;

            // Primaries and white are copied straight from the target gamut's Xn/Yn/Zn values.
            redTarget = new XnYnZn_xy(targetOptions.GamutCoordinates.Red.Xn, targetOptions.GamutCoordinates.Red.Yn, targetOptions.GamutCoordinates.Red.Zn);
            greenTarget = new XnYnZn_xy(targetOptions.GamutCoordinates.Green.Xn, targetOptions.GamutCoordinates.Green.Yn, targetOptions.GamutCoordinates.Green.Zn);
            blueTarget = new XnYnZn_xy(targetOptions.GamutCoordinates.Blue.Xn, targetOptions.GamutCoordinates.Blue.Yn, targetOptions.GamutCoordinates.Blue.Zn);
            peak = new XnYnZn_xy(targetOptions.GamutCoordinates.White.Xn, targetOptions.GamutCoordinates.White.Yn, targetOptions.GamutCoordinates.White.Zn);
            // Each black component is divided by the peak's Y, so a black Y of 0.05 with a peak Y
            // of 100 gives Yn = 0.0005; a zero peak Y yields infinite or NaN components.
            min = new XnYnZn_xy(DisplayData.MinReading.X / DisplayData.PeakReading.Y, DisplayData.MinReading.Y / DisplayData.PeakReading.Y, DisplayData.MinReading.Z / DisplayData.PeakReading.Y);

            var targetInfo = new TargetingInfo(DisplayData, outputCube.Is8Bit, targetOptions.IsVideoLevels, targetOptions);

			// Init the Interpolation nodes
            #region Init Interpolation
            Dictionary<ulong, INN_Node> RGB0Nodes = new Dictionary<ulong, INN_Node>();

            // Each side maps a 3D point to 2D left/right and up/down coordinates through its
            // lambdas; the three K sides receive points with one channel at the black bit, the
            // three W sides points with one channel at the peak bit.
            var KRYG_Side = new CubeSide() { Name = "KRYG_Side", LR_Value = point => point.X, UD_Value = point => point.Y }; // X: k - R A, Y: k-Y Z
            var KGCB_Side = new CubeSide() { Name = "KGCB_Side", LR_Value = point => -point.Z, UD_Value = point => point.Y }; // X: k - C A, Y: k-G Z
            var KBMR_Side = new CubeSide() { Name = "KBMR_Side", LR_Value = point => point.X, UD_Value = point => -point.Z }; // X: k - R A, Y: k-B Z
            var WCGY_Side = new CubeSide() { Name = "WCGY_Side", LR_Value = point => point.X, UD_Value = point => point.Z, IsWhiteSide = true }; // X: W - R X, Y: W-Y X
            var WYRM_Side = new CubeSide() { Name = "WYRM_Side", LR_Value = point => point.Z, UD_Value = point => point.Y, IsWhiteSide = true }; // X: W - B X, Y: W-G A
            var WMBC_Side = new CubeSide() { Name = "WMBC_Side", LR_Value = point => -point.X, UD_Value = point => point.Y, IsWhiteSide = true };  // X: W - M X, Y: W-C A
            // Receives every measurement that lies on any face, i.e. has some channel at the black
            // or peak bit.
            var GamutEdge = new List<INN_Node>();
            // Black bit as a short, used as the starting matrix point in the target-plane fill.
            var black = (short)targetInfo.Perc0_Bit;
            // Single-channel and neutral ramps keyed by signal level: red (G and B at black),
            // green, blue and neutral (R = G = B); they feed GamutEdgeDescription.
            var SwpRoundedToFilled = new List<Tuple<short, XnYnZn_xy>>();
            var swpGreen = new List<Tuple<short, XnYnZn_xy>>();
            var swpBlue = new List<Tuple<short, XnYnZn_xy>>();
            var swpNeutral = new List<Tuple<short, XnYnZn_xy>>();

            foreach (CharacterizationPoint meas in DisplayData.CharacterizationPoints)
            {
                // Measured percentages are moved into the target's bit depth before the black
                // test, e.g. a 10-bit 1020 is read as 8-bit 255, expressed again as a percentage.
                double measRPerc = ShiftPercentage(meas.R, DisplayData.Is8Bit, targetInfo.Is8Bit);
                double measGPerc = ShiftPercentage(meas.G, DisplayData.Is8Bit, targetInfo.Is8Bit);
                double measBPerc = ShiftPercentage(meas.B, DisplayData.Is8Bit, targetInfo.Is8Bit);
                // A measurement with any channel below the target's 0% value is dropped from every
                // list.
                if (measRPerc >= targetInfo.Perc0_Value && measGPerc >= targetInfo.Perc0_Value && measBPerc >= targetInfo.Perc0_Value)
                {
                    // have to get the actual value to serve as the reconnect node
                    var mCflat = new SignalBasedNode(measRPerc, measGPerc, measBPerc, targetInfo);
                    mCflat.SetValues(meas.X, meas.Y, meas.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal);

                    // Nodes are keyed by SignalIndex, so when two measurements share a signal
                    // triplet only the first is kept and the later one is ignored everywhere
                    // below.
                    if (!RGB0Nodes.ContainsKey(mCflat.SignalIndex))
                    {
                        RGB0Nodes.Add(mCflat.SignalIndex, mCflat);
                        // One point can join several ramps; the black point, with all three
                        // channels at the black bit, joins all four.
                        if (mCflat.SignalG == targetInfo.Perc0_Bit && mCflat.SignalB == targetInfo.Perc0_Bit)
                        {
                            SwpRoundedToFilled.Add(new Tuple<short, XnYnZn_xy>(mCflat.SignalR, new XnYnZn_xy(meas.X, meas.Y, meas.Z, targetInfo.ReferenceY)));
                        }
                        if (mCflat.SignalR == targetInfo.Perc0_Bit && mCflat.SignalB == targetInfo.Perc0_Bit)
                        {
                            swpGreen.Add(new Tuple<short, XnYnZn_xy>(mCflat.SignalG, new XnYnZn_xy(meas.X, meas.Y, meas.Z, targetInfo.ReferenceY)));
                        }
                        if (mCflat.SignalR == targetInfo.Perc0_Bit && mCflat.SignalG == targetInfo.Perc0_Bit)
                        {
                            swpBlue.Add(new Tuple<short, XnYnZn_xy>(mCflat.SignalB, new XnYnZn_xy(meas.X, meas.Y, meas.Z, targetInfo.ReferenceY)));
                        }
                        if (mCflat.SignalR == mCflat.SignalG && mCflat.SignalG == mCflat.SignalB)
                        {
                            swpNeutral.Add(new Tuple<short, XnYnZn_xy>(mCflat.SignalR, new XnYnZn_xy(meas.X, meas.Y, meas.Z, targetInfo.ReferenceY)));
                        }

                        // Each channel must pass the 0% test again on the node's signal value, or
                        // sit exactly on the black bit, before the point is sorted onto faces.
                        if (mCflat.SignalR >= targetInfo.Perc0_Value || mCflat.SignalR == targetInfo.Perc0_Bit)
                        {
                            if (mCflat.SignalG >= targetInfo.Perc0_Value || mCflat.SignalG == targetInfo.Perc0_Bit)
                            {
                                if (mCflat.SignalB >= targetInfo.Perc0_Value || mCflat.SignalB == targetInfo.Perc0_Bit)
                                {
                                    // A second node with the same signal and XYZ goes into the
                                    // face lists, separate from the node stored in RGB0Nodes.
                                    var reconnect = new SignalBasedNode(mCflat.SignalR, mCflat.SignalG, mCflat.SignalB, targetInfo);
                                    reconnect.SetValues(meas.X, meas.Y, meas.Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal); // to track the outer gamut

                                    #region Sorting gamut points into correct cubeside
                                    // A point is added to every face it lies on: red at peak with
                                    // G and B at black lands in WYRM_Side, KBMR_Side and
                                    // KRYG_Side.
                                    if (mCflat.SignalR == targetInfo.Perc0_Bit)
                                    {
                                        KGCB_Side.Points.Add(reconnect);
                                    }
                                    if (mCflat.SignalR == targetInfo.Peak_Bit)
                                    {
                                        WYRM_Side.Points.Add(reconnect);
                                    }
                                    if (mCflat.SignalG == targetInfo.Perc0_Bit)
                                    {
                                        KBMR_Side.Points.Add(reconnect);
                                    }
                                    if (mCflat.SignalG == targetInfo.Peak_Bit)
                                    {
                                        WCGY_Side.Points.Add(reconnect);
                                    }
                                    if (mCflat.SignalB == targetInfo.Perc0_Bit)
                                    {
                                        KRYG_Side.Points.Add(reconnect);
                                    }
                                    if (mCflat.SignalB == targetInfo.Peak_Bit)
                                    {
                                        WMBC_Side.Points.Add(reconnect);
                                    }
                                    #endregion
                                    if (mCflat.SignalR == targetInfo.Perc0_Bit || mCflat.SignalR == targetInfo.Peak_Bit || mCflat.SignalG == targetInfo.Perc0_Bit || mCflat.SignalG == targetInfo.Peak_Bit || mCflat.SignalB == targetInfo.Perc0_Bit || mCflat.SignalB == targetInfo.Peak_Bit)
                                    {
                                        GamutEdge.Add(reconnect);  // to track the outer gamut
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            var Cubeside = new CubeSide[] { KRYG_Side, KGCB_Side, KBMR_Side, WCGY_Side, WYRM_Side, WMBC_Side };

            // The four ramps form the gamut edge description for GenerateTargets, which returns
            // the target nodes keyed by LUT index and sets minNN_Target, which later bounds the
            // plane fill, and maxNN_Target, which goes to MirrorAboveWhiteVector.
            GamutEdgeDescription GamutDescriptor = new GamutEdgeDescription(swpNeutral, SwpRoundedToFilled, swpGreen, swpBlue, targetInfo);
            Dictionary<ulong, INN_Node> Target_Nodes = targetInfo.GenerateTargets(outputCube.AvailableIndexes, outputCube.LUT.Values, GamutDescriptor, mode, out minNN_Target, out maxNN_Target, ref redTarget, ref greenTarget, ref blueTarget);

            // The shared static spaces are read once per call; AdjustBlackToTarget swaps in the
            // BL_ pair.
            ColorspaceLUT_LookUpSpace inputSpace = InputSpace;
            ColorspaceLUT_LookUpSpace valueSpace = ValueSpace;
            var adjustBlack = targetInfo.TargetOptions.AdjustBlackToTarget;
            if (adjustBlack)
            {
                inputSpace = BL_AdjustInputSpace;
                valueSpace = BL_AdjustValueSpace;
            }
            // Interpolates from the measured nodes onto the target nodes with index direction
            // ViaMeasured; the results are read back from these same target node objects below.
            NaturalNeighborColorSpaceSpline.Interpolate(RGB0Nodes, Target_Nodes.Values.ToList(), inputSpace, valueSpace, ColorspaceLUT_IndexDirection.ViaMeasured, CalAppPlatform.Localizer.LOC("Target_final_gamut"));
            var outputLUT = new Dictionary<ulong, INN_Node>();

            // A shallow copy: the dictionary is new but holds the same node objects as
            // Target_Nodes, so the clamp below changes values seen through both.
            var finalData = new Dictionary<ulong, INN_Node>();
            foreach (var item in Target_Nodes)
            {
                finalData.Add(item.Key, item.Value);
            }
            // outputLUT ends up with every target node, each with any channel below the 0% value
            // raised to it.
            ClampOutOfGamutPoints(RGB0Nodes, finalData, targetInfo, outputLUT);

            outputCube.SetAllInterpolated();
            #region Fill the scaling information for the LUT into a 50-75 space

            // initially prescale to a signal lvl that is near mest the output requirements. To save value clipping the output in case a bright peak is targeted with a low output current cap.
            double initSignalMax = 1d;
            // Finds the highest signal channel among output nodes whose keys already exist in the
            // cube, and the highest red index among those keys.
            var maxDigitalSignal = double.MinValue;
            var lutMaxVert = (ushort)0;
            var lutMaxMaxVal = 0.0;
            foreach (var item in outputLUT)
            {
                if (outputCube.LUT.ContainsKey(item.Key))
                {
                    ushort red, green, blue;
                    Colorspace.DecodeIndexRGB(item.Key, out red, out green, out blue);
                    var sigRGB = item.Value.GetValues(ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaMeasured);
                    maxDigitalSignal = Math.Max(maxDigitalSignal, Math.Max(sigRGB.Item1, Math.Max(sigRGB.Item2, sigRGB.Item3)));
                    lutMaxVert = Math.Max(red, lutMaxVert);
                    if (lutMaxMaxVal != maxDigitalSignal)
                        lutMaxMaxVal = maxDigitalSignal;
                }
            }
            // Top vertex as a percentage: 8-bit divides by 2.55 (255 gives 100), 10-bit by 10.23
            // (1023 gives 100).
            double peakLutVal = outputCube.Is8Bit ? lutMaxVert / 2.55 : lutMaxVert / 10.23;
            double lowPrescale = 0d;
            // For relative gamma the scale maps the highest signal onto the top vertex; with
            // absolute gamma initSignalMax stays 1 and lowPrescale 0, so ScaleLutTo100 returns its
            // input unchanged.
            if (!targetInfo.IsAbsoluteGamma)
            {
                // Video levels remove the 16 or 64 code offset from the top vertex and use it as
                // the offset, 16 / 255 × 100 ≈ 6.27% for 8-bit.
                if (targetInfo.IsVideoLevels)
                {
                    peakLutVal = outputCube.Is8Bit ? (lutMaxVert - 16) / 2.55 : (lutMaxVert - 64) / 10.23;
                    lowPrescale = outputCube.Is8Bit ? 16 / 255d * 100 : 64 / 1023d * 100;
                }
                double hardwareMax = peakLutVal;
                // Example: 8-bit video levels with top vertex 235 give peakLutVal 85.88 and offset
                // 6.27; a highest signal of 80 gives a scale of 85.88 / 73.73 ≈ 1.165, so 80 maps
                // to 92.16, which is 235 / 2.55; full-range 10-bit at 1023 with a highest signal
                // of 80 gives a scale of 1.25.
                initSignalMax = 1d / ((maxDigitalSignal - lowPrescale) / hardwareMax);
            }
            // Key of the black vertex, all channels at the 0% bit, skipped below unless black is
            // adjusted and used as the black end of the ray fill.
            var blackLutKey = Colorspace.EncodeRGB_Index(targetInfo.Perc0_Bit, targetInfo.Perc0_Bit, targetInfo.Perc0_Bit);
            foreach (var item in outputLUT)
            {
                if (outputCube.LUT.ContainsKey(item.Key))
                {
                    // The black vertex keeps its existing values unless black is adjusted to
                    // target, yet it is still flagged as manually set, so the plane fill skips it.
                    if (adjustBlack || outputCube.LUT[item.Key].LutspaceIndex != blackLutKey)
                    {
                        var sigRGB = item.Value.GetValues(ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaMeasured);
                        var newR = ScaleLutTo100(sigRGB.Item1, initSignalMax, lowPrescale, peakLutVal);
                        var newG = ScaleLutTo100(sigRGB.Item2, initSignalMax, lowPrescale, peakLutVal);
                        var newB = ScaleLutTo100(sigRGB.Item3, initSignalMax, lowPrescale, peakLutVal);
                        outputCube.LUT[item.Key].SetRGB_Triplet(newR, newG, newB);

                    }
                    outputCube.LUT[item.Key].IsManualSet = true;
                }
                else if (outputCube is CubeLUT_Control_Virtual)
                {
                    // Output keys missing from the cube are added through CheckAddPoint only for a
                    // virtual cube; for any other cube they are not written.
                    var sigRGB = item.Value.GetValues(ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaMeasured);
                    var newR = ScaleLutTo100(sigRGB.Item1, initSignalMax, lowPrescale, peakLutVal);
                    var newG = ScaleLutTo100(sigRGB.Item2, initSignalMax, lowPrescale, peakLutVal);
                    var newB = ScaleLutTo100(sigRGB.Item3, initSignalMax, lowPrescale, peakLutVal);
                    var valLut = ((CubeLUT_Control_Virtual)outputCube).CheckAddPoint(item.Key);
                    valLut.SetRGB_Triplet(newR, newG, newB);
                    valLut.IsManualSet = true;
                }
            }
            if (targetInfo.IsAbsoluteGamma)
                WTW_Fill.MirrorAboveWhiteVector(outputCube.LUT, outputCube.AvailableIndexes, maxNN_Target, targetInfo);

            #endregion
            #region Fill Target Plane

            // Grid levels from black up to minNN_Target inclusive, sorted ascending because
            // GetRangedVals brackets against them in order.
            var orderedMaitrixItem = outputCube.AvailableIndexes.Where(val => (val <= minNN_Target && val >= targetInfo.Perc0_Bit)).ToList();
            orderedMaitrixItem.Sort();

            // The three planes below are the faces of the sub-cube [black, minNN_Target] where one
            // channel equals minNN_Target: RG_Plane holds R = minNN_Target, RB_Plane G =
            // minNN_Target and GB_Plane B = minNN_Target.
            var Kval = targetInfo.Perc0_Bit;
            // K-Plane, RG with R = k-Plane
            Plane RG_Plane = new Plane(new Vector3(minNN_Target, Kval, Kval), new Vector3(minNN_Target, minNN_Target, Kval), new Vector3(minNN_Target, minNN_Target, minNN_Target));
            // K-Plane, RG with B = k-Plane
            Plane RB_Plane = new Plane(new Vector3(Kval, minNN_Target, Kval), new Vector3(Kval, minNN_Target, minNN_Target), new Vector3(minNN_Target, minNN_Target, minNN_Target));
            // K-Plane, RG with G = k-Plane
            Plane GB_Plane = new Plane(new Vector3(Kval, Kval, minNN_Target), new Vector3(minNN_Target, Kval, minNN_Target), new Vector3(minNN_Target, minNN_Target, minNN_Target));
            var KPoint = new Point3D(Kval, Kval, Kval);
            // Values of the black vertex, the start of every ray interpolation; the black key must
            // exist in the cube.
            var dkLut = outputCube.LUT[blackLutKey];
            Interpolation_LUT_Point tVal = null;
            foreach (var valR in orderedMaitrixItem)
            {
                foreach (var valG in orderedMaitrixItem)
                {
                    foreach (var valB in orderedMaitrixItem)
                    {
                        var thisKey = Colorspace.EncodeRGB_Index(valR, valG, valB);
                        // Vertices already filled by the scaling step keep their values.
                        if (outputCube.LUT[thisKey].IsManualSet)
                            continue;
                        // The black vertex itself is computed here only when measured black is not
                        // used and MinY is above zero; otherwise it is skipped.
                        if (thisKey != blackLutKey || (!targetInfo.TargetOptions.UseMeasuredBlack && targetInfo.MinY > 0))
                        {
                            var thisPoint = new Point3D(valR, valG, valB);
                            // Casts a ray from black through the vertex and intersects it with
                            // each of the three faces.
                            var possibleTRG = PlaneCalc.PlanePointIntersection(KPoint, new Vector3(thisPoint), RG_Plane);
                            var possibleTRB = PlaneCalc.PlanePointIntersection(KPoint, new Vector3(thisPoint), RB_Plane);
                            var possibleTGB = PlaneCalc.PlanePointIntersection(KPoint, new Vector3(thisPoint), GB_Plane);

                            // Find A Plane from the B_PLane Matrix that contains the point
                            var possibleMatrixPoint = new Point3D(black, black, black);
                            // A hit counts when no coordinate exceeds minNN_Target and it is not
                            // the origin. Example with black 0 and minNN_Target 128: vertex (64,
                            // 32, 16) hits R = 128 at (128, 64, 32), so pvr is true, while the G
                            // hit (256, 128, 64) and the B hit (512, 256, 128) exceed 128.
                            var pvr = possibleTRG.X <= minNN_Target && possibleTRG.Y <= minNN_Target && possibleTRG.Z <= minNN_Target && (possibleTRG.X != 0 || possibleTRG.Y != 0 || possibleTRG.Z != 0);
                            var pvb = possibleTRB.X <= minNN_Target && possibleTRB.Y <= minNN_Target && possibleTRB.Z <= minNN_Target && (possibleTRB.X != 0 || possibleTRB.Y != 0 || possibleTRB.Z != 0);
                            var pvg = possibleTGB.X <= minNN_Target && possibleTGB.Y <= minNN_Target && possibleTGB.Z <= minNN_Target && (possibleTGB.X != 0 || possibleTGB.Y != 0 || possibleTGB.Z != 0);

                            // When several hits count, one face is chosen: R with G uses the R
                            // face, G with B the G face, R with B the B face and all three the R
                            // face; no valid hit throws.
                            if ((pvr && !pvb && !pvg) || (pvr && pvb))
                            {
                                // The hit's G and B are bracketed between grid levels and the four
                                // R = minNN_Target face vertices are bilinearly interpolated; all
                                // four keys must already be in outputCube.LUT.
                                possibleMatrixPoint = possibleTRG;
                                // Get Bounding Box for Matrix Point
                                var G_Bounding = GetRangedVals(orderedMaitrixItem, possibleMatrixPoint.Y);
                                var B_Bounding = GetRangedVals(orderedMaitrixItem, possibleMatrixPoint.Z);


                                var p00Key = Colorspace.EncodeRGB_Index(minNN_Target, G_Bounding[0], B_Bounding[0]);
                                var p10Key = Colorspace.EncodeRGB_Index(minNN_Target, G_Bounding[0], B_Bounding[1]);
                                var p01Key = Colorspace.EncodeRGB_Index(minNN_Target, G_Bounding[1], B_Bounding[0]);
                                var p11Key = Colorspace.EncodeRGB_Index(minNN_Target, G_Bounding[1], B_Bounding[1]);
                                var p00Val = outputCube.LUT[p00Key];
                                var p10Val = outputCube.LUT[p10Key];
                                var p01Val = outputCube.LUT[p01Key];
                                var p11Val = outputCube.LUT[p11Key];

                                tVal = CubeUtility.Interpolate_GB_Plane(p00Val, p10Val, p01Val, p11Val, possibleMatrixPoint.Y, possibleMatrixPoint.Z);
                            }
                            else if ((!pvr && pvb && !pvg) || (pvb && pvg))
                            {
                                // Same steps on the G = minNN_Target face, bracketing the hit's R
                                // and B.
                                possibleMatrixPoint = possibleTRB;
                                // Get Bounding Box for Matrix Point
                                var R_Bounding = GetRangedVals(orderedMaitrixItem, possibleMatrixPoint.X);
                                var B_Bounding = GetRangedVals(orderedMaitrixItem, possibleMatrixPoint.Z);

                                var p00Key = Colorspace.EncodeRGB_Index(R_Bounding[0], minNN_Target, B_Bounding[0]);
                                var p10Key = Colorspace.EncodeRGB_Index(R_Bounding[0], minNN_Target, B_Bounding[1]);
                                var p01Key = Colorspace.EncodeRGB_Index(R_Bounding[1], minNN_Target, B_Bounding[0]);
                                var p11Key = Colorspace.EncodeRGB_Index(R_Bounding[1], minNN_Target, B_Bounding[1]);
                                var p00Val = outputCube.LUT[p00Key];
                                var p10Val = outputCube.LUT[p10Key];
                                var p01Val = outputCube.LUT[p01Key];
                                var p11Val = outputCube.LUT[p11Key];

                                tVal = CubeUtility.Interpolate_RB_Plane(p00Val, p10Val, p01Val, p11Val, possibleMatrixPoint.X, possibleMatrixPoint.Z);

                            }
                            else if ((!pvr && !pvb && pvg) || (pvg && pvr))
                            {
                                // Same steps on the B = minNN_Target face, bracketing the hit's R
                                // and G.
                                possibleMatrixPoint = possibleTGB;
                                // Get Bounding Box for Matrix Point
                                var R_Bounding = GetRangedVals(orderedMaitrixItem, possibleMatrixPoint.X);
                                var G_Bounding = GetRangedVals(orderedMaitrixItem, possibleMatrixPoint.Y);

                                var p00Key = Colorspace.EncodeRGB_Index(R_Bounding[0], G_Bounding[0], minNN_Target);
                                var p10Key = Colorspace.EncodeRGB_Index(R_Bounding[0], G_Bounding[1], minNN_Target);
                                var p01Key = Colorspace.EncodeRGB_Index(R_Bounding[1], G_Bounding[0], minNN_Target);
                                var p11Key = Colorspace.EncodeRGB_Index(R_Bounding[1], G_Bounding[1], minNN_Target);
                                var p00Val = outputCube.LUT[p00Key];
                                var p10Val = outputCube.LUT[p10Key];
                                var p01Val = outputCube.LUT[p01Key];
                                var p11Val = outputCube.LUT[p11Key];

                                tVal = CubeUtility.Interpolate_RG_Plane(p00Val, p10Val, p01Val, p11Val, possibleMatrixPoint.X, possibleMatrixPoint.Y);
                            }
                            else
                                throw new Exception(string.Format("Cannot find plane for {0}, {1}, {2}", valR, valG, valB));

                            // percent is how far along the ray the vertex lies: in the example
                            // above |K to (64, 32, 16)| / |K to (128, 64, 32)| = 0.5, so each
                            // channel ends halfway between the black vertex value and the face
                            // value.
                            double d1 = Formulas.LineDistance(KPoint, possibleMatrixPoint);

                            double d2 = Formulas.LineDistance(KPoint, thisPoint);
                            var percent = d2 / d1;

                            double vR = (tVal.RedValue - dkLut.Red) * percent + dkLut.Red;
                            double vG = (tVal.GreenValue - dkLut.Green) * percent + dkLut.Green;
                            double vB = (tVal.BlueValue - dkLut.Blue) * percent + dkLut.Blue;
                            outputCube.LUT[thisKey].SetRGB_Triplet(vR, vG, vB);
                            outputCube.LUT[thisKey].IsManualSet = true;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the two neighbouring entries of an ascending list that bracket target, or the
        /// same entry twice when target is almost equal to it (MathNet AlmostEqual). Example with
        /// {0, 32, 64, 128}: 40 gives {32, 64} and 64 gives {64, 64}; values outside the list throw
        /// ArgumentOutOfRangeException, and an empty list fails in Last().
        /// </summary>
        static List<ushort> GetRangedVals(IList<ushort> available, double target)
        {
            var ranged = new List<ushort>();

            var values = available.ToArray();
            for (int i = 0; i < values.Length - 1; i++)
            {
                // The almost-equal test comes before the bracket test, so a target close to
                // values[i] returns that entry twice.
                if (target.AlmostEqual(values[i]))
                {
                    return new List<ushort>() { values[i], values[i] };
                }
                if (values[i] < target && target < values[i + 1])
                {
                    return new List<ushort>() { values[i], values[i + 1] };
                }
            }
            // The loop stops before the last entry, so a match on the last value is checked
            // separately.
            if (target.AlmostEqual(values.Last()))
            {
                return new List<ushort>() { values.Last(), values.Last() };
            }
            else
            {
                throw new ArgumentOutOfRangeException("target", string.Format("{2} is Not in range {0}, {1}", values.First(), values.Last(), target));
            }
        }

        /// <summary>
        /// Re-expresses a percentage of one bit depth in the other by going through the integer
        /// code; equal depths return the value untouched.
        /// </summary>
        static double ShiftPercentage(double value, bool is8BitSource, bool is8BitTarget)
        {
            if (is8BitSource == is8BitTarget) return value;

            // The sign is removed before the bit conversion and restored at the end, so -x
            // converts to minus the converted x.
            bool isNeg = false;
            if (value < 0)
            {
                value = -value;
                isNeg = true;
            }

            int bit = Utility.GetBitFromPercent(value, is8BitSource);

            // 10-bit to 8-bit drops two bits (1020 becomes 255); 8-bit to 10-bit uses
            // Shift_8Bit_To_10Bit.
            if (is8BitTarget)
                bit >>= 2;
            else
                bit = Utility.Shift_8Bit_To_10Bit((ushort)bit);
            double result = Utility.GetPercentActualFromBit(bit, is8BitTarget);

            if (isNeg) return -result;
            return result;
        }

        /// <summary>
        /// Builds CSV text with one line per node: three RGB values and three look-up coordinates
        /// in the given space and direction.
        /// </summary>
        private static string GetINNodeString(IEnumerable<INN_Node> values, ColorspaceLUT_LookUpSpace lookup, ColorspaceLUT_IndexDirection direction)
        {
            string output = "";
            foreach (var value in values)
            {
                var lutCoords = value.GetLookUpCoords(lookup, direction);
                // Only the exact type ColorValueBasedNode prints its value RGB; every other node
                // type, subclasses included, prints its signal RGB.
                if (value.GetType() == typeof(ColorValueBasedNode))
                {
                    output += string.Format("{0},{1},{2},{3},{4},{5}\n", value.ValueR, value.ValueG, value.ValueB, lutCoords.Item1, lutCoords.Item2, lutCoords.Item3);
                }
                else
                {
                    output += string.Format("{0},{1},{2},{3},{4},{5}\n", value.SignalR, value.SignalG, value.SignalB, lutCoords.Item1, lutCoords.Item2, lutCoords.Item3);
                }
            }
            return output;
        }

        /// <summary>
        /// Copies each node from pointsToValidate into finalData, overwriting any entry with the
        /// same key, after raising channels below the target's 0% value.
        /// </summary>
        static void ClampOutOfGamutPoints(Dictionary<ulong, INN_Node> inputData, Dictionary<ulong, INN_Node> pointsToValidate, TargetingInfo targetInfo, Dictionary<ulong, INN_Node> finalData)
        {
            var replacementValues = new Dictionary<ulong, INN_Node>();
            var ScaleFactor = new Dictionary<INN_Node, Tuple<double, double, double>>();
            // 1. Find invalid points where the "Signal" set is out of original gamut.
            int count = 0;
            foreach (var item in pointsToValidate)
            {
                var target = item.Value;

                if (TestIsInGamut(target, targetInfo))
                {
                    if (finalData.ContainsKey(item.Key))
                        finalData[item.Key] = item.Value;
                    else
                        finalData.Add(item.Key, target);
                }
                else
                {
                    // Example with a 0% value of 0: signal (-3, 50, 20) becomes (0, 50, 20); only
                    // the lower bound is enforced, and the change is written into the node object
                    // itself.
                    var oldVals = target.GetValues(ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaMeasured);
                    var r = Math.Max(targetInfo.Perc0_Value, oldVals.Item1);
                    var g = Math.Max(targetInfo.Perc0_Value, oldVals.Item2);
                    var b = Math.Max(targetInfo.Perc0_Value, oldVals.Item3);
                    target.SetValues(r, g, b, ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaMeasured);
                    count++;
                    if (finalData.ContainsKey(item.Key))
                        finalData[item.Key] = target;
                    else
                        finalData.Add(item.Key, target);
                }
            }
        }

        /// <summary>
        /// True only when no signal channel lies below the target's 0% value; a NaN channel fails
        /// the final equality, so it counts as out of gamut.
        /// </summary>
        private static bool TestIsInGamut(INN_Node lutPointData, TargetingInfo targetInfo)
        {
            var signalPerc = lutPointData.GetValues(ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc, ColorspaceLUT_IndexDirection.ViaMeasured);
            var r = signalPerc.Item1;
            if (r < targetInfo.Perc0_Value)
                r = targetInfo.Perc0_Value;
            var g = signalPerc.Item2;
            if (g < targetInfo.Perc0_Value)
                g = targetInfo.Perc0_Value;
            var b = signalPerc.Item3;
            if (b < targetInfo.Perc0_Value)
                b = targetInfo.Perc0_Value;
            return (r == signalPerc.Item1) && (g == signalPerc.Item2) && (b == signalPerc.Item3);
        }

        /// <summary>
        /// Scales all three channels by one ratio so the largest equals max: (0.2, 0.5, 0.4) with
        /// max 1 becomes (0.4, 1, 0.8); a largest channel of 0 gives an infinite or NaN ratio.
        /// </summary>
        public static LinearRGB NormalizeRGB(LinearRGB rgb, double max)
        {
            var peak = Math.Max(rgb.LinearRed, Math.Max(rgb.LinearGreen, rgb.LinearBlue));
            var ratio = max / peak;
            return new LinearRGB(rgb.LinearRed * ratio, rgb.LinearGreen * ratio, rgb.LinearBlue * ratio);
        }

        /// <summary>
        /// Applies a 0.45 power to each channel's magnitude, restores the sign and places the
        /// result in [minLutVal, peakLutVal]: linear 0.5 gives 0.5^0.45 ≈ 0.732, i.e. 73.2 with a
        /// range of 0 to 100.
        /// </summary>
        public static Tuple<double, double, double> ScaleLinearToLUT(LinearRGB rgb, double minLutVal, double peakLutVal)
        {
            // Declared in the order red, blue, green, but the tuple is returned as red, green,
            // blue.
            double red, blue, green;
            double range = peakLutVal - minLutVal;

            red = Math.Pow(Math.Abs(rgb.LinearRed), 0.45) * range;
            if (rgb.LinearRed < 0) red = -red;
            red += minLutVal;

            green = Math.Pow(Math.Abs(rgb.LinearGreen), 0.45) * range;
            if (rgb.LinearGreen < 0) green = -green;
            green += minLutVal;

            blue = Math.Pow(Math.Abs(rgb.LinearBlue), 0.45) * range;
            if (rgb.LinearBlue < 0) blue = -blue;
            blue += minLutVal;

            return new Tuple<double, double, double>(red, green, blue);
        }

        /// <summary>
        /// The range divides and then multiplies again, so the result is (inputVal - offset) ×
        /// scalar + offset; with scalar 1.25 and offset 0, 60 becomes 75, and a range of 0 yields
        /// NaN.
        /// </summary>
        private static double ScaleLutTo100(double inputVal, double scalar, double offset, double range)
        {
            return ((inputVal - offset) / range * scalar) * range + offset;
        }

        /// <summary>
        /// Removes the measured black from each channel, zeroes negative channels while shifting
        /// the luminance they carried onto the remaining channels in proportion to their share,
        /// floors at zero and applies the black offset again.
        /// </summary>
        private static LinearRGB RetargetMinMaxed(double paddedlinearR, double paddedlinearG, double paddedlinearB, CalGamut gamutCoordinates, double minY, double maxY)
        {
            // trueMin is black relative to peak: minY 0.1 with maxY 100 gives 0.001, leaving a
            // dynamic range of 0.999.
            var trueMin = minY / maxY;
            var dynamicRange = 1 - trueMin;
            var adjustR = (paddedlinearR - trueMin) / dynamicRange;
            var adjustG = (paddedlinearG - trueMin) / dynamicRange;
            var adjustB = (paddedlinearB - trueMin) / dynamicRange;


            // Check for Out of Gamut states
            var offR = adjustR < 0;
            var offG = adjustG < 0;
            var offB = adjustB < 0;

            // y_diff is the Y change caused by zeroing the negative channels, measured with the
            // gamut's primaries at maxY.
            var curTotalY = Formulas.RGBtoXYZ_(new LinearRGB(adjustR, adjustG, adjustB), gamutCoordinates, maxY).Yn;
            var tmpRGB_R = adjustR;
            var tmpRGB_G = adjustG;
            var tmpRGB_B = adjustB;
            if (offR)
                tmpRGB_R = 0;
            if (offG)
                tmpRGB_G = 0;
            if (offB)
                tmpRGB_B = 0;

            var y_diff = (Formulas.RGBtoXYZ_(new LinearRGB(tmpRGB_R, tmpRGB_G, tmpRGB_B), gamutCoordinates, maxY).Yn - curTotalY);
            // With all channels negative the result is plain zero; with two negative the one
            // remaining channel absorbs y_diff divided by its primary's Yn.
            if (offR && offG && offB)
            {
                tmpRGB_R = 0;
                tmpRGB_G = 0;
                tmpRGB_B = 0;
            }

            // Handle Two Offs
            else if (offR && offG)
            {
                tmpRGB_B -= y_diff / gamutCoordinates.Blue.Yn;
            }
            else if (offR && offB)
            {
                tmpRGB_G -= y_diff / gamutCoordinates.Green.Yn;
            }
            else if (offG && offB)
            {
                tmpRGB_R -= y_diff / gamutCoordinates.Red.Yn;
            }

            // Handle only one off
            else if (offR)
            {
                // With one channel negative y_diff is split by the remaining channels' shares: G
                // 0.3 and B 0.1 give gR 0.75 and bR 0.25, and the subtracted amounts are weighted
                // by each primary's Yn so their total Y equals y_diff; both shares are NaN when
                // the two remaining channels are zero.
                var bR = tmpRGB_B / (tmpRGB_B + tmpRGB_G);
                var gR = tmpRGB_G / (tmpRGB_B + tmpRGB_G);
                var y_RB = (y_diff) / (bR * gamutCoordinates.Blue.Yn + gR * gamutCoordinates.Green.Yn);
                tmpRGB_B -= (bR * y_RB);
                tmpRGB_G -= (gR * y_RB);
            }
            else if (offG)
            {
                var bG = tmpRGB_B / (tmpRGB_B + tmpRGB_R);
                var rG = tmpRGB_R / (tmpRGB_B + tmpRGB_R);
                var y_GB = (y_diff) / (bG * gamutCoordinates.Blue.Yn + rG * gamutCoordinates.Red.Yn);
                tmpRGB_B -= (bG * y_GB);
                tmpRGB_R -= (rG * y_GB);
            }
            else if (offB)
            {
                var gB = tmpRGB_G / (tmpRGB_G + tmpRGB_R);
                var rB = tmpRGB_R / (tmpRGB_G + tmpRGB_R);
                var y_BG = (y_diff) / (gB * gamutCoordinates.Green.Yn + rB * gamutCoordinates.Red.Yn);
                tmpRGB_G -= (gB * y_BG);
                tmpRGB_R -= (rB * y_BG);
            }


            // Floor for 0
            if (tmpRGB_R < 0)
                tmpRGB_R = 0;
            if (tmpRGB_G < 0)
                tmpRGB_G = 0;
            if (tmpRGB_B < 0)
                tmpRGB_B = 0;

            var curTotalY_test = Formulas.RGBtoXYZ_(new LinearRGB(tmpRGB_R, tmpRGB_G, tmpRGB_B), gamutCoordinates, maxY).Yn;

            // Each channel is divided by dynamicRange and trueMin is added before returning.
            tmpRGB_R = (tmpRGB_R / dynamicRange) + trueMin;
            tmpRGB_G = (tmpRGB_G / dynamicRange) + trueMin;
            tmpRGB_B = (tmpRGB_B / dynamicRange) + trueMin;

            return new LinearRGB(tmpRGB_R, tmpRGB_G, tmpRGB_B);

        }


        /// <summary>
        /// Tries to swap one vertex of a triangle for an opposing point so the triangle contains
        /// the 2D target, and returns the summed squared 3D distances with the three nodes.
        /// </summary>
        static Tuple<double, INN_Node[]> GetYBoundingTriangle(CubeSide plane, PointD_INNode[] origVertexes, List<Tuple<double, INN_Node>> opposingPoints, PointD targetPoint2D, Point3D target3D)
        {
            var origDistSqr1 = Formulas.LineDistanceSquared(target3D, origVertexes[0].OrignalPoint);
            var origDistSqr2 = Formulas.LineDistanceSquared(target3D, origVertexes[1].OrignalPoint);
            var origDistSqr3 = Formulas.LineDistanceSquared(target3D, origVertexes[2].OrignalPoint);

            var ordered = new List<Tuple<double, PointD_INNode>>()
            {
                new Tuple<double, PointD_INNode>(origDistSqr1, origVertexes[0] ),
                new Tuple<double, PointD_INNode>(origDistSqr2, origVertexes[1] ),
                new Tuple<double, PointD_INNode>(origDistSqr3, origVertexes[2] ),
            };
            // Vertices are tried farthest first, and for each one every opposing point in list
            // order; the first containing triangle is returned.
            ordered = ordered.OrderByDescending(pair => pair.Item1).ToList();

            foreach (var v3in in ordered)
            {
                foreach (var pair in opposingPoints)
                {
                    var reOrder = new List<Tuple<double, PointD_INNode>>(ordered);
                    reOrder.Remove(v3in);
                    // The opposing point's XnYnZn position is projected onto the side's 2D axes
                    // through its LR_Value and UD_Value lambdas.
                    var ter = pair.Item2.GetValues(ColorspaceLUT_LookUpSpace.XnYnZn, ColorspaceLUT_IndexDirection.ViaSignal);
                    var ter3D = new Point3D(ter.Item1, ter.Item2, ter.Item3);
                    var terPoint = new PointD(plane.LR_Value(ter3D), plane.UD_Value(ter3D));
                    var origDistSqr4 = Formulas.LineDistanceSquared(target3D, ter3D);
                    if (PlaneCalc.PointInTriangle(targetPoint2D, terPoint, reOrder[0].Item2.Point, reOrder[1].Item2.Point))
                    {
                        return new Tuple<double, INN_Node[]>(origDistSqr4 + reOrder[0].Item1 + reOrder[1].Item1, new INN_Node[] { pair.Item2, reOrder[0].Item2.Node, reOrder[1].Item2.Node });
                    }
                }
            }
            // No bounds found. Give back the orig distance and bounds.
            return new Tuple<double, INN_Node[]>(origDistSqr1 + origDistSqr2 + origDistSqr3, origVertexes.Select(vert => vert.Node).ToArray());
        }

        /// <summary>
        /// Keeps list sorted by ascending distance with at most three entries. Example: distances
        /// [1, 4, 9] plus 2 gives [1, 2, 4]; adding 10 finds index 3 and inserts nothing.
        /// </summary>
        static void CheckAdd(List<Tuple<double, INN_Node>> list, double distance, INN_Node node)
        {
            var max = 3;
            var index = 0;
            foreach (var pair in list)
            {
                // The node is skipped only if it appears at or before its insertion point; the
                // scan stops at the first larger distance.
                if (pair.Item2 == node)
                    return;
                if (distance < pair.Item1)
                    break;

                index++;
            }
            if (index < max)
                list.Insert(index, new Tuple<double, INN_Node>(distance, node));

            // Entries pushed past the third slot by an insertion are removed.
            while (list.Count > max)
                list.RemoveAt(max);
        }

        /// <summary>
        /// Same bit-depth conversion as ShiftPercentage but without sign handling, so a negative
        /// percentage goes into GetBitFromPercent as it is.
        /// </summary>
        static double AdjustBitDepth(double percentage, bool inputIs8Bit, bool outputIs8Bit)
        {
            if (inputIs8Bit != outputIs8Bit)
            {
                var bit = Utility.GetBitFromPercent(percentage, inputIs8Bit);
                if (!outputIs8Bit)
                    bit = Utility.Shift_8Bit_To_10Bit((ushort)bit);
                else
                    bit >>= 2;
                return Utility.GetPercentActualFromBit(bit, outputIs8Bit);
            }
            return percentage;
        }


    }
}
