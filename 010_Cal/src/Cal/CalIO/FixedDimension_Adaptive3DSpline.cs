/*
 * Builds a dense RGB lookup grid from a sparse set of assigned LUT points, then answers lookups
 * from the grid cube around each query. The constructor pads the luminance and saturation point
 * lists and fills the inherited InterpolatedLUT dictionary in stages. The stages are spline ramps
 * along the gray, primary and two-channel lines from black, splines along offset and saturation
 * lines, a 3D fill of the remaining keys at or above black, and, for video, values below black.
 * Each stage reads what earlier ones wrote, often through snapshots taken before parallel loops.
 * Static stopwatches are shared by all instances.
 */
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Cal.CalIO
{
    /// <summary>
    /// The grid is the full cross product of LuminancePoints in all three channels, so n axis
    /// values give up to n*n*n keys; for example, 5 values give 125.
    /// </summary>
    class FixedDimension_Adaptive3DSpline : Adaptive3dSpline
    {
        /// <summary>
        /// These timers are static, so every instance drives the same stopwatches.
        /// BuildInterpolatedLUT restarts each one per build, so they hold only the most recent
        /// stage timings.
        /// </summary>
        public static Stopwatch BuildLuminanceRampsTimer = new Stopwatch();
        public static Stopwatch BuildSatRampsTimer = new Stopwatch();
        public static Stopwatch FillOutTrilinearTimer = new Stopwatch();
        /// <summary>
        /// Unlike FillOutTrilinearTimer, this one is only started and stopped, never restarted. It
        /// therefore accumulates the time of FillOutTrilinear and FillOutBelowBlack across all
        /// builds and instances.
        /// </summary>
        internal static Stopwatch fillOutTrilinearTimer = new Stopwatch();
        protected readonly ushort Interval;
        /// <summary>
        /// This is the sorted grid axis, holding 0, the black level and the max index after
        /// padding. GetHighLowIndex binary-searches it, so it must stay ascending.
        /// </summary>
        protected readonly ushort[] LuminancePoints;
        protected readonly ushort[] SaturationPoints;
        /// <summary>
        /// This stays false until BuildInterpolatedLUT returns, so DoGetInterpolateTriplet defers
        /// to the base implementation during construction. The grid lookup reads corners by key and
        /// throws on any corner that is missing.
        /// </summary>
        private bool AllFixedPointsCalculated = false;
        internal Stopwatch resizeTimer = new Stopwatch();

        /// <summary>
        /// The base receives the closest active point above the 0% bit as its low bound and the
        /// last luminance point as its high bound, both taken from the unpadded list. That list is
        /// therefore expected to be ascending, with its top value last.
        /// </summary>
        public FixedDimension_Adaptive3DSpline(IEnumerable<I3D_LUT_Point> assignedLutVals, ushort[] luminancePoints, ushort[] saturationPoints, bool is8Bit, bool isVideo, GrayscalePriorityInterpolationMethod method, string ioMessage)
            : base(assignedLutVals, Utility.GetClosestActivePointAbove(luminancePoints, (ushort)Utility.GetBitFromPercent(0d, is8Bit, isVideo)), luminancePoints[luminancePoints.Length - 1], is8Bit
                  , isVideo, method, ioMessage)
        {
            if (luminancePoints == null)
            {
                throw new ArgumentNullException(nameof(luminancePoints));
            }
            if (luminancePoints.Length < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(luminancePoints), "Luminance Point Ramp must have a length of at least two.");
            }
            if (saturationPoints == null)
            {
                throw new ArgumentNullException(nameof(saturationPoints));
            }
            // This is the gap between the max active index and the second-to-last luminance point.
            // For example, MaxActivePointIndex 1023 with points ending in 960, 1023 gives 63.
            Interval = (ushort)(Description.MaxActivePointIndex - luminancePoints[luminancePoints.Length - 2]);

            //add color end points to lists if they aren't present as extremes may be important to populate dictionary.
            LuminancePoints = AddChannelsEndPoints(luminancePoints, Description.MaxIndex, Description.Perc0_Bit, true);
            // Saturation points are padded the same way, so BuildOffsetAxis and
            // BuildSaturationRamp also see the black and max values.
            SaturationPoints = AddChannelsEndPoints(saturationPoints, Description.MaxIndex, Description.Perc0_Bit, true);
            // After padding, the list holds 0, the black level and the max index, so it drops
            // below three entries only when two of those coincide and nothing else was given. For
            // example, black level 0 and an empty input give [0, max], which is replaced by an
            // empty array.
            if (SaturationPoints.Length < 3)
            {
                SaturationPoints = new ushort[0]; //no saturation necessary at two point or below as the priority method will create that automatically
            }
            // Fills the inherited InterpolatedLUT in place. Passing true runs the offset,
            // saturation, trilinear and below-black stages after the edge ramps.
            BuildInterpolatedLUT(InterpolatedLUT, LuminancePoints, SaturationPoints, Description, true);
            AllFixedPointsCalculated = true;
        }

        /// <summary>
        /// Returns a new sorted array with 0 (when ensureZero is set), blackLevel and maxVal
        /// present. Each of these is added only if missing, but duplicates already in the input
        /// stay. For example, [64, 512, 940] with black 64 and max 1023 gives [0, 64, 512, 940,
        /// 1023].
        /// </summary>
        protected static ushort[] AddChannelsEndPoints(ushort[] luminancePoints, ushort maxVal, ushort blackLevel, bool ensureZero)
        {
            List<ushort> lumPoints = new List<ushort>(luminancePoints);
            if (!lumPoints.Contains(0) & ensureZero)
            {
                // Inserting at the front is harmless because the list is sorted before it is
                // returned.
                lumPoints.Insert(0, 0);
            }
            if (!lumPoints.Contains(blackLevel))
            {
                lumPoints.Insert(0, blackLevel);
            }
            if (!lumPoints.Contains(maxVal))
            {
                lumPoints.Add(maxVal);
            }
            lumPoints.Sort();
            return lumPoints.ToArray();
        }

        /// <summary>
        /// The stages run in a fixed order because each one reads points the earlier ones wrote.
        /// Edge and diagonal ramps come first, then offset and saturation lines that sample them,
        /// then the 3D fill of what is still missing, and finally below-black values taken from
        /// at-black neighbours.
        /// </summary>
        private static void BuildInterpolatedLUT(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] luminancePoints, ushort[] saturationpPoints, LUT_Description lutDescription, bool fillOutTrilinear)
        {
            // This is the full grid size, used only as the progress total; for example, 9
            // luminance points give 729.
            int totalCount = luminancePoints.Length * luminancePoints.Length * luminancePoints.Length;
            // If every grid key already exists there is nothing to build, so the timers and status
            // updates are skipped as well.
            if (CheckFullGrid(interpolatedLUT, luminancePoints))
            {
                return;
            }
            BuildLuminanceRampsTimer.Restart();
            // Progress is reported after each stage as the current dictionary size against
            // totalCount.
            UpdateStatus(interpolatedLUT.Count, totalCount, lutDescription);
            BuildRamps(interpolatedLUT, luminancePoints, lutDescription);
            UpdateStatus(interpolatedLUT.Count, totalCount, lutDescription);
            BuildLuminanceRampsTimer.Stop();

            if (fillOutTrilinear)
            {
                BuildSatRampsTimer.Restart();
                BuildOffsetLuminanceRamps(interpolatedLUT, luminancePoints, saturationpPoints, lutDescription);
                UpdateStatus(interpolatedLUT.Count, totalCount, lutDescription);
                BuildSatRamps(interpolatedLUT, luminancePoints, saturationpPoints, lutDescription);
                UpdateStatus(interpolatedLUT.Count, totalCount, lutDescription);
                BuildSatRampsTimer.Stop();

                FillOutTrilinearTimer.Restart();
                FillOutTrilinear(interpolatedLUT, luminancePoints, saturationpPoints, lutDescription);
                UpdateStatus(interpolatedLUT.Count, totalCount, lutDescription);
                // FillOutBelowBlack reads keys at the black level that the trilinear pass fills,
                // so it has to run after that pass.
                if (lutDescription.IsVideo)
                {
                    FillOutBelowBlack(interpolatedLUT, luminancePoints, saturationpPoints, lutDescription);
                }
                UpdateStatus(interpolatedLUT.Count, totalCount, lutDescription);
                FillOutTrilinearTimer.Stop();
            }

        }

        /// <summary>
        /// Checks all n*n*n combinations of the given points and stops at the first missing key.
        /// Extra keys that lie off the grid do not affect the result.
        /// </summary>
        private static bool CheckFullGrid(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] luminancePoints)
        {
            foreach (var redIndex in luminancePoints)
            {
                foreach (var greenIndex in luminancePoints)
                {
                    foreach (var blueIndex in luminancePoints)
                    {
                        ulong index = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
                        if (!interpolatedLUT.ContainsKey(index))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Lists of 33 or fewer entries are left as they are. Longer ones keep every even position,
        /// any entry equal to bit_0_Perc, and the last entry, in their original order. For example,
        /// 35 values at positions 0 to 34 keep positions 0, 2, ..., 32 and 34, which is 18 in all.
        /// The black value is also kept if it sat at an odd position.
        /// </summary>
        private static void CheckAndPareDownList(List<ushort> listMax, ushort bit_0_Perc)
        {
            // The array snapshot is taken before the list is cleared, since the loop refills the
            // same list object from it.
            ushort[] orderedListMax = listMax.ToArray();
            if (listMax.Count > 33)
            {
                listMax.Clear();
                for (int i = 0; i < orderedListMax.Length - 1; i++) //we may have issues if there are only 2 points to be interpolated
                {
                    if (orderedListMax[i] == bit_0_Perc || i % 2 == 0) //only get every other point unless it's the second point
                    {
                        listMax.Add(orderedListMax[i]);
                    }
                }
                listMax.Add(orderedListMax.Last()); //make sure the last one matches
            }
        }

        /// <summary>
        /// Fits one spline per channel along seven lines from black: the gray diagonal, the three
        /// single-channel edges and the three two-channel diagonals. It writes values at the pared
        /// luminance points at or above black.
        /// </summary>
        private static void BuildRamps(Dictionary<ulong, Interpolation_LUT_Point> lut, ushort[] LuminancePoints, LUT_Description description)
        {
            ushort blackLevel = description.Perc0_Bit;
            var interpolationPoints = LuminancePoints.Where(index => index >= blackLevel).ToList();

            CheckAndPareDownList(interpolationPoints, blackLevel);

            // These queries are deferred. Each one is evaluated when its FillOutRamp call
            // enumerates it, so it sees lut as the earlier calls in this method left it.
            var grayPoints = lut.Values.Where(point => point.BlueIndex == point.GreenIndex && point.GreenIndex == point.RedIndex).OrderBy(point => point.BlueIndex);
            var rRampPoints = lut.Values.Where(point => point.BlueIndex == blackLevel && point.GreenIndex == blackLevel).OrderBy(point => point.RedIndex);
            var gRampPoitns = lut.Values.Where(point => point.BlueIndex == blackLevel && point.RedIndex == blackLevel).OrderBy(point => point.GreenIndex);
            var bRampPoints = lut.Values.Where(point => point.RedIndex == blackLevel && point.GreenIndex == blackLevel).OrderBy(point => point.BlueIndex);
            var yRampPoints = lut.Values.Where(point => point.BlueIndex == point.GreenIndex && point.RedIndex == blackLevel).OrderBy(point => point.BlueIndex);
            var cRampPoints = lut.Values.Where(point => point.BlueIndex == point.RedIndex && point.GreenIndex == blackLevel).OrderBy(point => point.RedIndex);
            var mRampPoints = lut.Values.Where(point => point.RedIndex == point.GreenIndex && point.BlueIndex == blackLevel).OrderBy(point => point.GreenIndex);
            if (lut.Count >= 8)
            {
                // The first three flags mark which channels rise along the line: all three on
                // gray, one on a single-channel edge and two on a diagonal. The last flag selects
                // the cube-edge anchoring in FillOutRamp.
                FillOutRamp(lut, grayPoints, interpolationPoints, point => point.RedIndex, index => Colorspace.EncodeRGB_Index(index, index, index), true, true, true, true, description);
                FillOutRamp(lut, rRampPoints, interpolationPoints, point => point.RedIndex, index => Colorspace.EncodeRGB_Index(index, blackLevel, blackLevel), true, false, false, true, description);
                FillOutRamp(lut, gRampPoitns, interpolationPoints, point => point.GreenIndex, index => Colorspace.EncodeRGB_Index(blackLevel, index, blackLevel), false, true, false, true, description);
                FillOutRamp(lut, bRampPoints, interpolationPoints, point => point.BlueIndex, index => Colorspace.EncodeRGB_Index(blackLevel, blackLevel, index), false, false, true, true, description);
                FillOutRamp(lut, yRampPoints, interpolationPoints, point => point.BlueIndex, index => Colorspace.EncodeRGB_Index(blackLevel, index, index), false, true, true, true, description);
                FillOutRamp(lut, cRampPoints, interpolationPoints, point => point.RedIndex, index => Colorspace.EncodeRGB_Index(index, blackLevel, index), true, false, true, true, description);
                FillOutRamp(lut, mRampPoints, interpolationPoints, point => point.RedIndex, index => Colorspace.EncodeRGB_Index(index, index, blackLevel), true, true, false, true, description);
            }
        }



        /// <summary>
        /// For each output channel, fits a spline from ramp position (read by indexVal) to that
        /// channel's value. It then evaluates the three splines at every position in
        /// interpolationPoints and passes the results to CheckAddPoint under the key built by
        /// GetColorspaceIndex. By content, the *InterpolationIndexes lists hold output values and
        /// the *InterpolationVals lists hold positions. They are passed to GetMostAdvancedSpline as
        /// positions first, then values.
        /// </summary>
        private static void FillOutRamp(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLut, IEnumerable<I3D_LUT_Point> ramp, List<ushort> interpolationPoints, Func<I3D_LUT_Point, double> indexVal, Func<ushort, ulong> GetColorspaceIndex,  bool redIsRamp, bool greenIsRamp, bool blueIsRamp, bool isCubeEdge, LUT_Description description)
        {
            // The ramp is materialized once so the deferred query runs a single time and every
            // list below lines up by position.
            var rampList = ramp.ToList();
            var rampIndexes = rampList.Select(indexVal).ToList(); //these may not actually be the indexes of the LUT we're at.
            var redVals = rampList.Select(point => point.RedValue).ToList();
            var greenVals = rampList.Select(point => point.GreenValue).ToList();
            var blueVals = rampList.Select(point => point.BlueValue).ToList();
            IInterpolation redSpline, greenSpline, blueSpline;
            var redInterpolationIndexes = new List<double>(redVals);
            var greenInterpolationIndexes = new List<double>(greenVals);
            var blueInterpolationIndexes = new List<double>(blueVals);
            List<double> redInterpolationVals;
            List<double> greenInterpolationVals;
            List<double> blueInterpolationVals;
            // On cube edges, SetLowAnchors edits rampIndexes and the three value lists in place,
            // and all three splines then share that one position list. Elsewhere each channel gets
            // its own position copy, since TrimBottomOuttedIndexes may add a 0 entry for one
            // channel and not for another.
            if (isCubeEdge)
            {
                SetLowAnchors(rampIndexes, redInterpolationIndexes, redIsRamp, greenInterpolationIndexes, greenIsRamp, blueInterpolationIndexes, blueIsRamp);
                redInterpolationVals = rampIndexes;
                greenInterpolationVals = rampIndexes;
                blueInterpolationVals = rampIndexes;
            }
            else
            {
                redInterpolationVals = TrimBottomOuttedIndexes(rampIndexes, redInterpolationIndexes, redIsRamp, description);
                greenInterpolationVals = TrimBottomOuttedIndexes(rampIndexes, greenInterpolationIndexes, greenIsRamp, description);
                blueInterpolationVals = TrimBottomOuttedIndexes(rampIndexes, blueInterpolationIndexes, blueIsRamp, description);
            }
            redSpline = Splines.GetMostAdvancedSpline(redInterpolationVals, redInterpolationIndexes, false);
            greenSpline = Splines.GetMostAdvancedSpline(greenInterpolationVals, greenInterpolationIndexes, false);
            blueSpline = Splines.GetMostAdvancedSpline(blueInterpolationVals, blueInterpolationIndexes, false);

            
            // The key is decoded back to three channel indices for CheckAddPoint. The splines
            // themselves are evaluated at the ramp position interpIndex.
            foreach (var interpIndex in interpolationPoints)
            {
                Colorspace.DecodeIndexRGB(GetColorspaceIndex(interpIndex), out ushort redKey, out ushort greenKey, out ushort blueKey);
                double interpolatedRedIndex = redSpline.Interpolate(interpIndex);
                double interpolatedGreenIndex = greenSpline.Interpolate(interpIndex);
                double interpolatedBlueIndex = blueSpline.Interpolate(interpIndex);
                CheckAddPoint(interpolatedLut, redKey, greenKey, blueKey, interpolatedRedIndex, interpolatedGreenIndex, interpolatedBlueIndex, description);
            }
        }

        /// <summary>
        /// For a rising channel, finds the first sample whose value is above Perc0_Value, draws the
        /// line through it and the next sample, and lowers each earlier sample onto that line where
        /// the line is lower. If the positions lack 0, the line's intercept is prepended as the
        /// value at position 0, both to currentVals in place and to the returned copy. Non-rising
        /// channels, and lines with no such sample or only the last one, come back unchanged.
        /// </summary>
        private static List<double> TrimBottomOuttedIndexes(List<double> allIndexes, List<double> currentVals, bool isRamp, LUT_Description description)
        {
            var allIndexesBack = new List<double>(allIndexes);
            if (isRamp)
            {
                double lowestGoodIndex = Double.NaN;
                double lowestGoodVal = Double.NaN;
                int indexFloor = -1;
                for (int i = 0; i < allIndexes.Count; i++)
                {
                    if (currentVals[i] > description.Perc0_Value)
                    {
                        indexFloor = i;
                        lowestGoodIndex = allIndexes[i];
                        lowestGoodVal = currentVals[i];
                        break;
                    }
                }
                // For example, take positions [100, 200, 300], values [0, 0.2, 0.5] and
                // Perc0_Value 0. The floor is at 200, so m = 0.003 and b = -0.4. The value at 100
                // becomes -0.1, and -0.4 is prepended at position 0.
                if (indexFloor != -1 && indexFloor < allIndexes.Count - 1)
                {
                    double highIndex = allIndexes[indexFloor + 1];
                    double highVal = currentVals[indexFloor + 1];
                    double m = (highVal - lowestGoodVal) / (highIndex - lowestGoodIndex);
                    double b = highVal - m * highIndex;
                    for (int i = 0; i < indexFloor; i++)
                    {
                        double newVal = m * allIndexes[i] + b;
                        // Values are only ever lowered, so a sample that already lies below the
                        // line keeps its value.
                        if (newVal < currentVals[i])
                        {
                            currentVals[i] = newVal;
                        }
                    }
                    // Both lists gain the entry together, so their lengths stay equal for the
                    // spline fit.
                    if (!allIndexesBack.Contains(0))
                    {
                        currentVals.Insert(0, b);
                        allIndexesBack.Insert(0, 0d);
                    }
                }
            }
            return allIndexesBack;
        }

        /// <summary>
        /// Makes cube-edge splines start at position 0. If 0 is missing, it is prepended with value
        /// 0 for rising channels and a copy of the first value for flat ones. Then a mirrored point
        /// is prepended at minus the next position, with a negated value for rising channels and a
        /// repeated value for flat ones. This relies on ascending positions, so any 0 already
        /// present sits first. Empty lists are left untouched.
        /// </summary>
        private static void SetLowAnchors(List<double> existingIndexes, List<double> redVals, bool redIsRamp, List<double> greenVals, bool greenIsRamp, List<double> blueVals, bool blueIsRamp)
        {
            if (existingIndexes.Count > 0)
            {
                if (!existingIndexes.Contains(0))
                {
                    existingIndexes.Insert(0, 0f);
                    if (redIsRamp)
                    {
                        redVals.Insert(0, 0f);
                    }
                    else
                    {
                        redVals.Insert(0, redVals[0]);
                    }
                    if (greenIsRamp)
                    {
                        greenVals.Insert(0, 0f);
                    }
                    else
                    {
                        greenVals.Insert(0, greenVals[0]);
                    }

                    if (blueIsRamp)
                    {
                        blueVals.Insert(0, 0f);
                    }
                    else
                    {
                        blueVals.Insert(0, blueVals[0]);
                    }
                }
                // For example, positions [64, 128] with red rising at [0.1, 0.3] first become [0,
                // 64, 128] and [0, 0.1, 0.3], then [-64, 0, 64, 128] and [-0.1, 0, 0.1, 0.3]. A
                // flat channel at 0.02 simply repeats 0.02.
                existingIndexes.Insert(0, -existingIndexes[1]);
                if (redIsRamp)
                {
                    redVals.Insert(0, -redVals[1]);
                }
                else
                {
                    redVals.Insert(0, redVals[0]);
                }
                if (greenIsRamp)
                {
                    greenVals.Insert(0, -greenVals[1]);
                }
                else
                {
                    greenVals.Insert(0, greenVals[0]);
                }
                if (blueIsRamp)
                {
                    blueVals.Insert(0, -blueVals[1]);
                }
                else
                {
                    blueVals.Insert(0, blueVals[0]);
                }
            }
        }

        /// <summary>
        /// For each saturation point at or above black, fixed in turn on red, green and blue,
        /// BuildOffsetAxis fits lines on which a second channel is held at another saturation point
        /// and the third varies. Different fixed values run on parallel workers.
        /// </summary>
        private static List<Interpolation_LUT_Point> BuildOffsetLuminanceRamps(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] luminancePoints, ushort[] pointsToInterpolate, LUT_Description lutDescription)
        {
            List<ushort> interpolationPoints = luminancePoints.Where(index => index >= lutDescription.Perc0_Bit).ToList();

            CheckAndPareDownList(interpolationPoints, lutDescription.Perc0_Bit);

            // The snapshot is taken before the parallel loop, so every worker reads the same
            // inputs and never the points other workers insert. The returned list is this
            // snapshot, not the new points.
            List<Interpolation_LUT_Point> fixedAndRamps = new List<Interpolation_LUT_Point>(interpolatedLUT.Values);
            //force post-black as the constants           
            Parallel.ForEach(pointsToInterpolate, new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount }, (saturationIndex) =>
            {
                if (saturationIndex >= lutDescription.Perc0_Bit)
                {
                    BuildOffsetAxis(interpolatedLUT, fixedAndRamps, pointsToInterpolate, saturationIndex, GamutColor.Red, interpolationPoints, lutDescription);
                    BuildOffsetAxis(interpolatedLUT, fixedAndRamps, pointsToInterpolate, saturationIndex, GamutColor.Green, interpolationPoints, lutDescription);
                    BuildOffsetAxis(interpolatedLUT, fixedAndRamps, pointsToInterpolate, saturationIndex, GamutColor.Blue, interpolationPoints, lutDescription);
                }
            });

            return fixedAndRamps;
        }



        /// <summary>
        /// Runs after the offset stage, so its snapshot includes those results. For each saturation
        /// point at or above black, it fits six lines. Red, green and blue fix one channel while
        /// the other two rise together. Cyan, magenta and yellow fix two channels while the third
        /// rises.
        /// </summary>
        private static void BuildSatRamps(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] luminancePoints, ushort[] saturationpPoints, LUT_Description lutDescription)
        {
            List<ushort> interpolationPoints = luminancePoints.Where(index => index >= lutDescription.Perc0_Bit).ToList();

            CheckAndPareDownList(interpolationPoints, lutDescription.Perc0_Bit);

            // The workers share this snapshot and only read it; new points go to interpolatedLUT.
            List<Interpolation_LUT_Point> fixedAndRamps = new List<Interpolation_LUT_Point>(interpolatedLUT.Values);
            Parallel.ForEach(saturationpPoints, new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount }, (saturationIndex) =>
            {
                if (saturationIndex >= lutDescription.Perc0_Bit)
                {
                    //force post black as constants
                    BuildSaturationRamp(interpolatedLUT, fixedAndRamps, saturationIndex, GamutColor.Red, interpolationPoints, lutDescription);
                    BuildSaturationRamp(interpolatedLUT, fixedAndRamps, saturationIndex, GamutColor.Green, interpolationPoints, lutDescription);
                    BuildSaturationRamp(interpolatedLUT, fixedAndRamps, saturationIndex, GamutColor.Blue, interpolationPoints, lutDescription);
                    BuildSaturationRamp(interpolatedLUT, fixedAndRamps, saturationIndex, GamutColor.Cyan, interpolationPoints, lutDescription);
                    BuildSaturationRamp(interpolatedLUT, fixedAndRamps, saturationIndex, GamutColor.Magenta, interpolationPoints, lutDescription);
                    BuildSaturationRamp(interpolatedLUT, fixedAndRamps, saturationIndex, GamutColor.Yellow, interpolationPoints, lutDescription);
                }
            });

        }

        /// <summary>
        /// Selects from fixedPoints the samples on the line for color, sets the key builder and the
        /// position read from each sample, and flags the rising channels. For example, Red with
        /// fixedVal 512 takes points (512, g, g) ordered by blue and positioned by green. It writes
        /// keys (512, p, p) for each p in listMax.
        /// </summary>
        private static void BuildSaturationRamp(Dictionary<ulong, Interpolation_LUT_Point> lut, List<Interpolation_LUT_Point> fixedPoints, ushort fixedVal, GamutColor color, List<ushort> listMax, LUT_Description description)
        {
            IEnumerable<I3D_LUT_Point> copyRampPoints;
            Func<ushort, ulong> colorSpaceIndex = null;
            Func<I3D_LUT_Point, double> getIndex = null;
            bool redIsRamp = false;
            bool greenIsRamp = false;
            bool blueIsRamp = false;
            switch (color)
            {
                case GamutColor.Red:
                    copyRampPoints = fixedPoints.Where(index => index.RedIndex == fixedVal && index.GreenIndex == index.BlueIndex).OrderBy(point => point.BlueIndex);
                    colorSpaceIndex = lookupIndex => Colorspace.EncodeRGB_Index(fixedVal, lookupIndex, lookupIndex);
                    getIndex = point => point.GreenIndex;
                    greenIsRamp = true;
                    blueIsRamp = true;
                    break;
                case GamutColor.Green:
                    copyRampPoints = fixedPoints.Where(index => index.GreenIndex == fixedVal && index.RedIndex == index.BlueIndex).OrderBy(point => point.RedIndex);
                    colorSpaceIndex = lookupIndex => Colorspace.EncodeRGB_Index(lookupIndex, fixedVal, lookupIndex);
                    getIndex = point => point.RedIndex;
                    redIsRamp = true;
                    blueIsRamp = true;
                    break;
                case GamutColor.Blue:
                    copyRampPoints = fixedPoints.Where(index => index.BlueIndex == fixedVal && index.GreenIndex == index.RedIndex).OrderBy(point => point.RedIndex);
                    colorSpaceIndex = lookupIndex => Colorspace.EncodeRGB_Index(lookupIndex, lookupIndex, fixedVal);
                    getIndex = point => point.RedIndex;
                    redIsRamp = true;
                    greenIsRamp = true;
                    break;
                case GamutColor.Cyan:
                    copyRampPoints = fixedPoints.Where(index => index.GreenIndex == fixedVal && index.BlueIndex == fixedVal).OrderBy(point => point.RedIndex);
                    colorSpaceIndex = lookupIndex => Colorspace.EncodeRGB_Index(lookupIndex, fixedVal, fixedVal);
                    getIndex = point => point.RedIndex;
                    redIsRamp = true;
                    break;
                case GamutColor.Magenta:
                    copyRampPoints = fixedPoints.Where(index => index.RedIndex == fixedVal && index.BlueIndex == fixedVal).OrderBy(point => point.GreenIndex);
                    colorSpaceIndex = lookupIndex => Colorspace.EncodeRGB_Index(fixedVal, lookupIndex, fixedVal);
                    getIndex = point => point.GreenIndex;
                    greenIsRamp = true;
                    break;
                case GamutColor.Yellow:
                    copyRampPoints = fixedPoints.Where(index => index.RedIndex == fixedVal && index.GreenIndex == fixedVal).OrderBy(point => point.BlueIndex);
                    colorSpaceIndex = lookupIndex => Colorspace.EncodeRGB_Index(fixedVal, fixedVal, lookupIndex);
                    getIndex = point => point.BlueIndex;
                    blueIsRamp = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(color), "color must be Red, Green, Blue, Cyan, Magenta, Yellow");
            }
            // At least five samples are needed before a line is fitted. Count and FillOutRamp both
            // enumerate the query over the unchanging snapshot, so they see the same samples.
            if (copyRampPoints.Count() > 4)
            {
                //false for the spline doesn't need to be forced ramp because it's taking the R, G, or B as the independent variable.
                FillOutRamp(lut, copyRampPoints, listMax, getIndex, colorSpaceIndex, redIsRamp, greenIsRamp, blueIsRamp, false, description);
            }
        }


        /// <summary>
        /// For each saturation point index at or above black, builds two lines in the plane where
        /// the color channel equals fixedVal. One line holds a second channel at index and varies
        /// the third; the other swaps those roles. For example, Red with fixedVal 512 and index 256
        /// fits (512, 256, b) against blue and (512, g, 256) against green.
        /// </summary>
        private static void BuildOffsetAxis(Dictionary<ulong, Interpolation_LUT_Point> lut, List<Interpolation_LUT_Point> fixedPoints,
            ushort[] saturationPoints, ushort fixedVal, GamutColor color, List<ushort> listMax, LUT_Description lutDescription)
        {
            foreach (var index in saturationPoints)
            {
                if (index >= lutDescription.Perc0_Bit) //never compare below black
                {
                    IEnumerable<I3D_LUT_Point> copyRampPoints;
                    IEnumerable<I3D_LUT_Point> copy2RampPoints;
                    Func<ushort, ulong> indexFunc;
                    Func<ushort, ulong> copy2IndexFunc;
                    Func<I3D_LUT_Point, double> indexValFunc;
                    Func<I3D_LUT_Point, double> copy2ValFunc;
                    bool redIsRamp = false;
                    bool greenIsRamp = false;
                    bool blueIsRamp = false;
                    bool copy2RedIsRamp = false;
                    bool copy2GreenIsRamp = false;
                    bool copy2BlueIsRamp = false;
                    switch (color)
                    {
                        case GamutColor.Red:
                            copyRampPoints = fixedPoints.Where(point => point.RedIndex == fixedVal && point.GreenIndex == index).OrderBy(point => point.BlueIndex);
                            indexFunc = lookupIndex => Colorspace.EncodeRGB_Index(fixedVal, index, lookupIndex);
                            indexValFunc = point => point.BlueIndex;
                            blueIsRamp = true;
                            copy2RampPoints = fixedPoints.Where(point => point.RedIndex == fixedVal && point.BlueIndex == index).OrderBy(point => point.GreenIndex);
                            copy2IndexFunc = lookupIndex => Colorspace.EncodeRGB_Index(fixedVal, lookupIndex, index);
                            copy2ValFunc = point => point.GreenIndex;
                            copy2GreenIsRamp = true;
                            break;
                        case GamutColor.Green:
                            copyRampPoints = fixedPoints.Where(point => point.GreenIndex == fixedVal && point.RedIndex == index).OrderBy(point => point.BlueIndex);
                            indexFunc = lookupIndex => Colorspace.EncodeRGB_Index(index, fixedVal, lookupIndex);
                            indexValFunc = point => point.BlueIndex;
                            blueIsRamp = true;
                            copy2RampPoints = fixedPoints.Where(point => point.GreenIndex == fixedVal && point.BlueIndex == index).OrderBy(point => point.RedIndex);
                            copy2IndexFunc = lookupIndex => Colorspace.EncodeRGB_Index(lookupIndex, fixedVal, index);
                            copy2ValFunc = point => point.RedIndex;
                            copy2RedIsRamp = true;
                            break;
                        case GamutColor.Blue:
                            copyRampPoints = fixedPoints.Where(point => point.BlueIndex == fixedVal && point.GreenIndex == index).OrderBy(point => point.RedIndex);
                            indexFunc = lookupIndex => Colorspace.EncodeRGB_Index(lookupIndex, index, fixedVal);
                            indexValFunc = point => point.RedIndex;
                            redIsRamp = true;
                            copy2RampPoints = fixedPoints.Where(point => point.BlueIndex == fixedVal && point.RedIndex == index).OrderBy(point => point.GreenIndex);
                            copy2IndexFunc = lookupIndex => Colorspace.EncodeRGB_Index(index, lookupIndex, fixedVal);
                            copy2ValFunc = point => point.GreenIndex;
                            copy2GreenIsRamp = true;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(color), "Expects color to be R, G, or B");
                    }
                    // The two lines are checked separately, so one can be fitted while the other
                    // has too few samples.
                    if (copyRampPoints.Count() > 4)
                    {
                        FillOutRamp(lut, copyRampPoints, listMax, indexValFunc, indexFunc, redIsRamp, greenIsRamp, blueIsRamp, false, lutDescription);
                    }
                    if (copy2RampPoints.Count() > 4)
                    {
                        FillOutRamp(lut, copy2RampPoints, listMax, copy2ValFunc, copy2IndexFunc, copy2RedIsRamp, copy2GreenIsRamp, copy2BlueIsRamp, false, lutDescription);
                    }

                }
            }
        }

        /// <summary>
        /// Visits every combination of luminance points at or above black and interpolates each key
        /// missing from the copy, using only the copy as source. For example, 6 such points give
        /// 216 keys to check. Red values are split across workers, and each worker handles only
        /// keys with its own red value.
        /// </summary>
        private static void FillOutTrilinear(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] luminancePoints, ushort[] saturationpPoints, LUT_Description lutDescription)
        {
            //copy here so that we're not resupplying values we've calculated above this step in the tree.
            var FixedAndRamps = new Dictionary<ulong, Interpolation_LUT_Point>(interpolatedLUT);
            fillOutTrilinearTimer.Start();
            IEnumerable<ushort> blackAndAbove = luminancePoints.Where(index => index >= lutDescription.Perc0_Bit);
            // blackAndAbove is a deferred query that the inner loops re-run. It yields the same
            // values each time because luminancePoints is not changed here.
            Parallel.ForEach(blackAndAbove, new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount }, (redIndex) =>
            {
                foreach (var greenIndex in blackAndAbove)
                {
                    foreach (var blueIndex in blackAndAbove)
                    {
                        ulong key = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
                        // Keys filled by earlier stages are kept; only gaps are interpolated.
                        if (!FixedAndRamps.ContainsKey(key))
                        {
                            Interpolate3D_Point(interpolatedLUT, FixedAndRamps, redIndex, greenIndex, blueIndex, lutDescription);
                        }
                    }
                }
            });
            fillOutTrilinearTimer.Stop();
        }

        /// <summary>
        /// The triplet is computed from fixedPoints only and written to interpolatedLut. When these
        /// are different dictionaries, a result never feeds another point in the same pass.
        /// </summary>
        protected static void Interpolate3D_Point(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLut, Dictionary<ulong, Interpolation_LUT_Point> fixedPoints, ushort redIndex, ushort greenIndex, ushort blueIndex, LUT_Description description)
        {
            RGB_Lut_Triplet interpolateTriplet = GetInterpolateTriplet(fixedPoints, redIndex, greenIndex, blueIndex, description);
            CheckAddPoint(interpolatedLut, redIndex, greenIndex, blueIndex, interpolateTriplet.Red, interpolateTriplet.Green, interpolateTriplet.Blue, description);
        }

        /// <summary>
        /// Fills grid keys that have at least one channel below the black level. A below-black
        /// channel takes its value from GetValFromBit. Each other channel takes its value from the
        /// point where every below-black channel is raised to black. Keys with all three channels
        /// below go to CheckAddDefaultPoint, and keys with none below are skipped.
        /// </summary>
        private static void FillOutBelowBlack(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] luminancePoints, ushort[] saturationpPoints, LUT_Description lutDescription)
        {
            ushort bit_0_Perc = lutDescription.Perc0_Bit;
            var ignoreVals = new List<Interpolation_LUT_Point>(interpolatedLUT.Values);
            fillOutTrilinearTimer.Start();
            // Holds values for the below-black luminance points, computed once before the parallel
            // loop and then only read.
            Dictionary<ushort, double> bbVals = new Dictionary<ushort, double>();
            foreach (var index in luminancePoints)
            {
                if (index < bit_0_Perc)
                {
                    double bbVal = lutDescription.GetValFromBit(index);
                    bbVals.Add(index, bbVal);
                }
            }

            // The raised keys combine only luminance points at or above black, the same set the
            // trilinear pass visits. Any such key absent from this copy makes the indexer throw
            // KeyNotFoundException.
            var aboveBlack = new Dictionary<ulong, Interpolation_LUT_Point>(interpolatedLUT);
            // All reads here are of at-or-above-black keys and go to the copy taken above, so
            // they never touch the dictionary the workers insert into.
            Parallel.ForEach(luminancePoints, new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount }, (redIndex) =>
            {
                foreach (var greenIndex in luminancePoints)
                {
                    foreach (var blueIndex in luminancePoints)
                    {
                        bool redIsBelowBlack = redIndex < bit_0_Perc;
                        bool greenIsBelowBlack = greenIndex < bit_0_Perc;
                        bool blueIsBelowBlack = blueIndex < bit_0_Perc;
                        // The branches go from most to fewest below-black channels, so each key
                        // matches exactly one case.
                        if (redIsBelowBlack & greenIsBelowBlack & blueIsBelowBlack)
                        {
                            CheckAddDefaultPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, lutDescription);
                        }
                        else if (redIsBelowBlack & greenIsBelowBlack)
                        {
                            // For example, with black 64 and key (0, 16, 512), red and green are
                            // below black. They come from bbVals for 0 and 16, and blue is the
                            // blue value stored at (64, 64, 512).
                            ulong cyan_index = Colorspace.EncodeRGB_Index(bit_0_Perc, bit_0_Perc, blueIndex);
                            CheckAddPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, bbVals[redIndex], bbVals[greenIndex], aboveBlack[cyan_index].BlueValue, lutDescription);
                        }
                        else if (redIsBelowBlack & blueIsBelowBlack)
                        {
                            ulong magenta_index = Colorspace.EncodeRGB_Index(bit_0_Perc, greenIndex, bit_0_Perc);
                            CheckAddPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, bbVals[redIndex], aboveBlack[magenta_index].GreenValue, bbVals[blueIndex], lutDescription);
                        }
                        else if (blueIsBelowBlack & greenIsBelowBlack)
                        {
                            ulong yellow_index = Colorspace.EncodeRGB_Index(redIndex, bit_0_Perc, bit_0_Perc);
                            CheckAddPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, aboveBlack[yellow_index].RedValue, bbVals[greenIndex], bbVals[blueIndex], lutDescription);
                        }
                        else if (redIsBelowBlack)
                        {
                            ulong red_index = Colorspace.EncodeRGB_Index(bit_0_Perc, greenIndex, blueIndex); //this could also be previously disqualified…
                            CheckAddPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, bbVals[redIndex], aboveBlack[red_index].GreenValue, aboveBlack[red_index].BlueValue, lutDescription);
                        }
                        else if (greenIsBelowBlack)
                        {
                            ulong green_index = Colorspace.EncodeRGB_Index(redIndex, bit_0_Perc, blueIndex);
                            CheckAddPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, aboveBlack[green_index].RedValue, bbVals[greenIndex], aboveBlack[green_index].BlueValue, lutDescription);
                        }
                        else if (blueIsBelowBlack)
                        {
                            ulong blue_index = Colorspace.EncodeRGB_Index(redIndex, greenIndex, bit_0_Perc);
                            CheckAddPoint(interpolatedLUT, redIndex, greenIndex, blueIndex, aboveBlack[blue_index].RedValue, aboveBlack[blue_index].GreenValue, bbVals[blueIndex], lutDescription);
                        }
                    }
                }
            });
            fillOutTrilinearTimer.Stop();
        }

        /// <summary>
        /// After the build, finds the grid cube around the query on LuminancePoints. Its eight
        /// corners, each paired with its distance to the query, are blended by InterpolateValue.
        /// </summary>
        protected override RGB_Lut_Triplet DoGetInterpolateTriplet(ushort redIndex, ushort greenIndex, ushort blueIndex)
        {
            if (!AllFixedPointsCalculated)
            {
                return base.DoGetInterpolateTriplet(redIndex, greenIndex, blueIndex);
            }
            SetupInterpolation(InterpolatedLUT, redIndex, greenIndex, blueIndex, LuminancePoints, out Tuple<double, Interpolation_LUT_Point> wPoint, out Tuple<double, Interpolation_LUT_Point> kPoint,
                out Tuple<double, Interpolation_LUT_Point> rPoint, out Tuple<double, Interpolation_LUT_Point> gPoint, out Tuple<double, Interpolation_LUT_Point> bPoint, out Tuple<double, Interpolation_LUT_Point> cPoint,
                out Tuple<double, Interpolation_LUT_Point> mPoint, out Tuple<double, Interpolation_LUT_Point> yPoint);
            return InterpolateValue(wPoint, kPoint, rPoint, gPoint, bPoint, cPoint, mPoint, yPoint, redIndex, greenIndex, blueIndex, true);
        }

        /// <summary>
        /// Brackets each channel between the nearest grid values below and above, then fetches the
        /// eight corners. w is high in all channels and k low in all. r, g and b are high only in
        /// their own channel. c, m and y are low only in red, green and blue respectively. A
        /// channel on an exact grid value has equal low and high, so a query on a grid key returns
        /// eight copies of that point.
        /// </summary>
        internal static void SetupInterpolation(Dictionary<ulong, Interpolation_LUT_Point> pointList, ushort redIndex, ushort greenIndex, ushort blueIndex, ushort[] builtPoints,
            out Tuple<double, Interpolation_LUT_Point> wPoint, out Tuple<double, Interpolation_LUT_Point> kPoint, out Tuple<double, Interpolation_LUT_Point> rPoint, out Tuple<double, Interpolation_LUT_Point> gPoint,
            out Tuple<double, Interpolation_LUT_Point> bPoint, out Tuple<double, Interpolation_LUT_Point> cPoint, out Tuple<double, Interpolation_LUT_Point> mPoint, out Tuple<double, Interpolation_LUT_Point> yPoint)
        {
            GetHighLowIndex(redIndex, builtPoints, out ushort redLow, out ushort redHigh);
            GetHighLowIndex(greenIndex, builtPoints, out ushort greenLow, out ushort greenHigh);
            GetHighLowIndex(blueIndex, builtPoints, out ushort blueLow, out ushort blueHigh);

            wPoint = GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenHigh, blueHigh, pointList);
            kPoint = GetPoint(redIndex, greenIndex, blueIndex, redLow, greenLow, blueLow, pointList);
            rPoint = GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenLow, blueLow, pointList);
            gPoint = GetPoint(redIndex, greenIndex, blueIndex, redLow, greenHigh, blueLow, pointList);
            bPoint = GetPoint(redIndex, greenIndex, blueIndex, redLow, greenLow, blueHigh, pointList);
            cPoint = GetPoint(redIndex, greenIndex, blueIndex, redLow, greenHigh, blueHigh, pointList);
            mPoint = GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenLow, blueHigh, pointList);
            yPoint = GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenHigh, blueLow, pointList);
        }

        /// <summary>
        /// Array.BinarySearch needs builtPoints in ascending order. An exact hit returns that value
        /// for both bounds; otherwise the complement of the result is the position of the first
        /// larger entry. For example, [0, 64, 512, 1023] searched for 300 yields ~2, so below is 64
        /// and above is 512. A value above the last entry makes the upper read run past the array
        /// and throw. Padded LuminancePoints starts at 0, so no value falls below it.
        /// </summary>
        private static void GetHighLowIndex(ushort searchIndex, ushort[] builtPoints, out ushort justBelowIndex, out ushort justAboveIndex)
        {
            justBelowIndex = 0;
            justAboveIndex = 0;
            int index = Array.BinarySearch(builtPoints, searchIndex);
            if (index >= 0)
            {
                justBelowIndex = builtPoints[index];
                justAboveIndex = builtPoints[index];
                return;
            }
            index = ~index;
            justBelowIndex = builtPoints[index - 1];
            justAboveIndex = builtPoints[index];
        }

        /// <summary>
        /// The corner is read with the indexer, so a corner missing from allPoints throws
        /// KeyNotFoundException instead of yielding null. The distance is measured from the query
        /// indices to that corner point.
        /// </summary>
        private static Tuple<double, Interpolation_LUT_Point> GetPoint(ushort redIndex, ushort greenIndex, ushort blueIndex,
            ushort redControlIndex, ushort greenControlIndex, ushort blueControlIndex, Dictionary<ulong, Interpolation_LUT_Point> allPoints)
        {
            ulong key = Colorspace.EncodeRGB_Index(redControlIndex, greenControlIndex, blueControlIndex);
            Interpolation_LUT_Point point = allPoints[key];
            return new Tuple<double, Interpolation_LUT_Point>(CubeUtility.CalculateRGB_Distance(redIndex, greenIndex, blueIndex, point), point);
        }



        public void Resize(ushort[] newRampSize)
        {
            AllFixedPointsCalculated = true;
        }
    }
}
