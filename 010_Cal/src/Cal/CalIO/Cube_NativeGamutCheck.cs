/*
 * Plans and records a native-gamut read of a display's RGB cube. The constructor takes the extreme
 * luminance-ramp indexes to form the eight cube corners. It picks three chroma-ramp levels near
 * 20, 60 and 85 percent. It then walks the luminance grid to collect extra points on the gray
 * diagonal, on the cube's twelve edges, or on a face where the other two channels match one of
 * those levels. CurrentReadPositions passes the extra nodes to the selected controller and returns
 * the points to read: the corners alone, or, when a profile prerequisite is requested, the corners
 * followed by the extra points. SetMeasuredState later builds NativeGamut from the primaries and
 * white and fills the log, and Completed stays false until it has run.
 */
using CalAppPlatform;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Read a limited set of points to get the native gamut and other details about the display behavior.
    /// </summary>
    class Cube_NativeGamutCheck : ICubeChildCommand, IComposableCalibrationCommand
    {
        IOptions OptionInfo;
        AutoCalLog Log;

        /// <summary>
        /// Measurements fetched once in the constructor for the eight corners; SetMeasuredState
        /// later reads their chromaticity and XYZ values.
        /// </summary>
        MeasureDataPoint red, green, blue, cyan, magenta, yellow, white, black;
        /// <summary>
        /// Packed 32-bit points to read. It starts as the eight corners in white, red, green, blue,
        /// cyan, magenta, yellow, black order, and is replaced by the longer list only when
        /// doProfilePreReq is set.
        /// </summary>
        int[] readPoints;
        /// <summary>
        /// Chroma-ramp indexes nearest 20, 60 and 85 percent; IsSideValue accepts only these levels
        /// for the two in-face channels.
        /// </summary>
        readonly ushort lowIndex, midIndex, highIndex;

        /// <summary>
        /// Determined natively supported gamut of target display
        /// </summary>
        public CalGamut NativeGamut { get; private set; }

        readonly CubeDataSet Data;

        /// <summary>
        /// Colorspace-encoded indexes of the extra points that are not corners. This list is filled
        /// whether or not doProfilePreReq is set, and it is handed on in CurrentReadPositions.
        /// </summary>
        List<ulong> newNodesCSIndex = new List<ulong>();

        internal Cube_NativeGamutCheck(CubeDataSet data, bool doProfilePreReq, IOptions optionInfo, AutoCalLog log)
        {
            Data = data;
            OptionInfo = optionInfo;
            Log = log;

            // The highest and lowest active luminance-ramp indexes act as full drive and black
            // when forming the corners.
            ushort max = data.LuminanceRamps.GetActiveBitIndexesAsShorts().Max();
            ushort min = data.LuminanceRamps.GetActiveBitIndexesAsShorts().Min();

            //We use unpacked for in case we are at super black levels
            int unpackedRedPoint = CubeCollection.PackTo32Bit(max, min, min);
            int unpackedGreenPoint = CubeCollection.PackTo32Bit(min, max, min);
            int unpackedBluePoint = CubeCollection.PackTo32Bit(min, min, max);

            int unpackedCyanPoint = CubeCollection.PackTo32Bit(min, max, max);
            int unpackedMagentaPoint = CubeCollection.PackTo32Bit(max, min, max);
            int unpackedYellowPoint = CubeCollection.PackTo32Bit(max, max, min);

            int unpackedWhitePoint = CubeCollection.PackTo32Bit(max, max, max);
            int unpackedBlackPoint = CubeCollection.PackTo32Bit(min, min, min);

            // Order matters, because SetMeasuredState writes ProfileData in readPoints order; the
            // corners therefore come first.
            readPoints = new int[] { unpackedWhitePoint, unpackedRedPoint, unpackedGreenPoint, unpackedBluePoint, unpackedCyanPoint, unpackedMagentaPoint, unpackedYellowPoint, unpackedBlackPoint };

            red = data.GetSingleMeasure(unpackedRedPoint);
            green = data.GetSingleMeasure(unpackedGreenPoint);
            blue = data.GetSingleMeasure(unpackedBluePoint);

            cyan = data.GetSingleMeasure(unpackedCyanPoint);
            magenta = data.GetSingleMeasure(unpackedMagentaPoint);
            yellow = data.GetSingleMeasure(unpackedYellowPoint);

            white = data.GetSingleMeasure(unpackedWhitePoint);
            black = data.GetSingleMeasure(unpackedBlackPoint);

            List<ushort> chromaRampsList = data.ChromaRamps.GetActiveBitIndexesAsShorts().ToList();

            // Ties at 20 and 60 percent resolve to the lower ramp entry, and ties at 85 percent
            // resolve to the higher one.
            lowIndex = GetClosestPerc(chromaRampsList, (ushort)Utility.GetBitFromPercent(20, optionInfo.Is8Bit, optionInfo.IsVideoLevels), false);
            midIndex = GetClosestPerc(chromaRampsList, (ushort)Utility.GetBitFromPercent(60, optionInfo.Is8Bit, optionInfo.IsVideoLevels), false);
            highIndex = GetClosestPerc(chromaRampsList, (ushort)Utility.GetBitFromPercent(85, optionInfo.Is8Bit, optionInfo.IsVideoLevels), true);

            ushort[] gridVals = new ushort[] { lowIndex, midIndex, highIndex };

            ushort[] gridList = data.LuminanceRamps.GetActiveBitIndexesAsShorts();
            ushort[] chromaActive = data.ChromaRamps.GetActiveBitIndexesAsShorts();

            List<int> readPointSet = new List<int>();

            foreach (ushort red in gridList)
            {
                foreach (ushort green in gridList)
                {
                    foreach (ushort blue in gridList)
                    {
                        // The first and last luminance grid entries serve as the cube's min and
                        // max for the edge and face tests.
                        if (IsGamutEdge(red, green, blue, gridList.First(), gridVals, gridList.Last()))
                        {
                            var point = CubeCollection.PackTo32Bit(red, green, blue);

                            // Corners are already in readPoints, so only new points are collected;
                            // each RGB triple is visited once, so no point is added twice.
                            if (!readPoints.Contains(point))
                            {
                                newNodesCSIndex.Add(Colorspace.EncodeRGB_Index(red, green, blue));
                                readPointSet.Add(point);
                            }
                        }
                    }
                }
            }

            if (doProfilePreReq)
            {
                // The corners are placed ahead of the extra points so the fixed order above still
                // holds, and the log is flagged as holding a full profile.
                readPointSet.InsertRange(0, readPoints);
                readPoints = readPointSet.ToArray();

                this.Log.HasFullProfile = true;
            }
        }

        public bool SwitchingPoints { get { return false; } }

        public void UpdateLut(CubeLUT_Control cubeLut) { }

        #region ICubeChildCommand & IComposableCalibrationCommand Members

        public IOptionsForIO Options { get { return OptionInfo; } }

        /// <summary>
        /// NativeGamut is assigned only in SetMeasuredState, so both completion flags stay false
        /// until the measured state has been applied.
        /// </summary>
        public bool Completed { get { return NativeGamut != null; } }

        public bool CompletedSuccessfully { get { return NativeGamut != null; } }

        public bool IsInitialized { get { return true; } }

        public string StatusMessage
        {
            get
            {
                return Localizer.LOC("READING_NATIVEGAMUT");
            }
        }

        public void SetMeasuredState(CalDisplay display)
        {
            CalGamut gamut = new CalGamut(Localizer.LOC("AutoCube_Gamut"));
            // The primaries are set with x, y and Yn, while white gets chromaticity only;
            // CalculateYn is switched on before ProcessGamutUpdate runs.
            gamut.Red.SetAll(red.x, red.y, red.Yn);
            gamut.Green.SetAll(green.x, green.y, green.Yn);
            gamut.Blue.SetAll(blue.x, blue.y, blue.Yn);

            gamut.White.SetAll(white.x, white.y);
            gamut.CalculateYn = true;
            gamut.ProcessGamutUpdate();

            NativeGamut = gamut;

            Log.NativeGamut = gamut;
            Log.PeakReading = new XYZ(white.X, white.Y, white.Z);
            Log.MinReading = new XYZ(black.X, black.Y, black.Z);
            Log.RedReading = new XYZ(red.X, red.Y, red.Z);
            Log.GreenReading = new XYZ(green.X, green.Y, green.Z);
            Log.BlueReading = new XYZ(blue.X, blue.Y, blue.Z);
            Log.CyanReading = new XYZ(cyan.X, cyan.Y, cyan.Z);
            Log.MagentaReading = new XYZ(magenta.X, magenta.Y, magenta.Z);
            Log.YellowReading = new XYZ(yellow.X, yellow.Y, yellow.Z);

            List<XML_DataSet_XYZData> profRead = new List<XML_DataSet_XYZData>();
            foreach (var point in readPoints)
            {
                // Each point is fetched again from Data rather than from the fields, so the extra
                // points are included too. Its index is rebuilt from the measure's own channel
                // indexes.
                MeasureDataPoint mdp = Data.GetSingleMeasure(point);
                XML_DataSet_XYZData read = new XML_DataSet_XYZData() 
                {
                    Index = Colorspace.EncodeRGB_Index(mdp.RedIndex,mdp.GreenIndex,mdp.BlueIndex),
                    X = mdp.X,
                    Y = mdp.Y,
                    Z = mdp.Z
                };
                profRead.Add(read);
            }
            Log.ProfileData = profRead.ToArray();
        }

        /// <summary>
        /// Gets the current set of command points from our state.
        /// </summary>
        /// <returns></returns>
        public int[] CurrentReadPositions()
        {
            (OptionInfo.SelectedCubeController as LuminanceRampCubeDescription).AddDynamicPoints(newNodesCSIndex);
            // On every call, newNodesCSIndex has already been passed to the selected controller,
            // cast as LuminanceRampCubeDescription; readPoints itself is returned unchanged.
            return readPoints;
        }
        #endregion

        #region Local Private Methods
        /// <summary>
        /// Tolerance used for every min, max and grid-level match in IsGamutEdge and IsSideValue;
        /// it is static, so all instances share it.
        /// </summary>
        static double rgbPercCloseEnough = 0.005;
        /// <summary>
        /// Gets the Closest point value as defined by percentage of the input set of values.
        /// </summary>
        /// <param name="commandList"></param>
        /// <param name="bitLevel"></param>
        /// <param name="equidistantReturnsHigher"></param>
        /// <returns></returns>
        private static ushort GetClosestPerc(List<ushort> commandList, ushort bitLevel, bool equidistantReturnsHigher)
        {
            // An exact hit returns at once. Otherwise the nearest entries below and above are
            // compared. For example, with list {0, 51, 102, 153, 204, 255} and level 128, the low
            // entry 102 is 26 away and the high entry 153 is 25 away, so 153 is returned.
            if (commandList.Contains(bitLevel)) { return bitLevel; }

            var low = commandList.Where(val => val <= bitLevel);
            var high = commandList.Where(val => val >= bitLevel);

            ushort? lowVal = null;
            ushort? highVal = null;

            if (low.Count() != 0)
            {
                lowVal = low.Max();
            }
            if (high.Count() != 0)
            {
                highVal = high.Min();
            }

            // When the level lies outside the list, the one side that exists wins. An empty list
            // leaves both null, and Value then throws InvalidOperationException.
            if (lowVal == null) { return highVal.Value; }
            if (highVal == null) { return lowVal.Value; }

            int distanceFromLow = Math.Abs(bitLevel - lowVal.Value);
            int distanceFromHigh = Math.Abs(highVal.Value - bitLevel);

            // On equal distances, for example 100 and 120 around 110, the result is 100 unless
            // equidistantReturnsHigher is true.
            if (distanceFromLow < distanceFromHigh || (distanceFromLow == distanceFromHigh && !equidistantReturnsHigher))
            {
                return lowVal.Value;
            }

            return highVal.Value;
        }

        /// <summary>
        /// Accepts a grid point when it lies on the gray diagonal, on one of the cube's twelve
        /// edges, or on a face with both other channels at chosen levels.
        /// </summary>
        private static bool IsGamutEdge(ushort red, ushort green, ushort blue, ushort min, ushort[] gridVals, ushort max)
        {
            //Gray values are always gamut edge
            if (((float)red).AlmostEqual((float)green) && ((float)green).AlmostEqual((float)blue))
            {
                // The gray test calls AlmostEqual without the explicit tolerance, unlike the edge
                // and face tests below.
                return true;
            }
            else if (((float)green).AlmostEqual((float)min, rgbPercCloseEnough) && ((float)blue).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        ((float)red).AlmostEqual((float)min, rgbPercCloseEnough) && ((float)blue).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        ((float)red).AlmostEqual((float)min, rgbPercCloseEnough) && ((float)green).AlmostEqual((float)min, rgbPercCloseEnough) ||

                        ((float)red).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)green).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        ((float)red).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)blue).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        ((float)green).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)blue).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        
                        ((float)green).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)red).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        ((float)blue).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)green).AlmostEqual((float)min, rgbPercCloseEnough) ||
                        ((float)blue).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)red).AlmostEqual((float)min, rgbPercCloseEnough) ||

                        ((float)red).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)green).AlmostEqual((float)max, rgbPercCloseEnough) ||
                        ((float)red).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)blue).AlmostEqual((float)max, rgbPercCloseEnough) ||
                        ((float)green).AlmostEqual((float)max, rgbPercCloseEnough) && ((float)blue).AlmostEqual((float)max, rgbPercCloseEnough))
            {
                // The twelve pairings cover the cube's edges. Two channels at min give the lines
                // from black to each primary. One at max with another at min gives the
                // primary-to-secondary lines. Two at max give the lines from each secondary to
                // white.
                return true;
            }
            else if (IsSideValue(red, green, blue, min, gridVals, max) || IsSideValue(green, red, blue, min, gridVals, max) || IsSideValue(blue, green, red, min, gridVals, max))
            {
                // Each channel in turn is tried as the face axis. The order of the other two does
                // not matter, because IsSideValue checks both against the same levels.
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when sideAxisVal sits at min or max, which puts the point on a cube face, and both
        /// other channels match any gridVals entry. With three distinct levels that allows up to
        /// nine points per face, if the luminance grid contains them.
        /// </summary>
        private static bool IsSideValue(ushort sideAxisVal, ushort xAxisVal, ushort yAxisVal, ushort min, ushort[] gridVals, ushort max)
        {
            if (((float)sideAxisVal).AlmostEqual((float)min, rgbPercCloseEnough) || ((float)sideAxisVal).AlmostEqual((float)max, rgbPercCloseEnough))
            {
                bool foundxVal = false;
                bool foundyval = false;
                foreach (ushort val in gridVals)
                {
                    foundxVal |= ((float)xAxisVal).AlmostEqual((float)val, rgbPercCloseEnough);
                    foundyval |= ((float)yAxisVal).AlmostEqual((float)val, rgbPercCloseEnough);
                }
                return foundxVal && foundyval;
            }
            return false;
        }
        #endregion
    }
}
