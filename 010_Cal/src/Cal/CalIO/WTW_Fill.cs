using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;
using MathNet.Numerics;

namespace Cal.CalIO
{
    internal static class WTW_Fill
    {
        /// <summary>
        /// Steps run in a fixed order: the peak ceiling first, then the three faces, the three
        /// corner lines and the white ramp, and the remaining gaps last. Each later step reads
        /// entries that the earlier steps wrote.
        /// </summary>
        public static void FillOutAboveWhite(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                      ushort[] finalLUTPoints,
                                      LUT_Description lutDescription)
        {
            // Establish the pivot point that will be the relative white for the above white area.
            ushort brightestSetPoint = lutDescription.bit_100_Perc;
            // Min() throws InvalidOperationException if no set point lies below bit_100_Perc, so
            // at least one must exist.
            var nextLowestStep = finalLUTPoints.Where(val => val < brightestSetPoint).Min();
            ushort highestCalibratable = lutDescription.MaxCalibratedPointIndex;

            // If you don't have white, take the next two points below.
            if (!lutDescription.FinalLutContainsWhite && !(highestCalibratable > brightestSetPoint))
            {
                // The lowest set point above bit_100_Perc replaces the pivot when white itself was
                // not calibrated. Min() throws if no such point exists.
                var newszlop = finalLUTPoints.Where(val => val > brightestSetPoint).Min();

                // Fill out points above the brightest point all the way up to the max brightness based on that which is
                // above or below it.
                SetJustAboveForMissing100Perc(interpolatedLUT, finalLUTPoints, lutDescription);

                // From here on, every step projects from this next set point up instead of from
                // bit_100_Perc.
                highestCalibratable = newszlop;
            }


            // Fill the top part of the body.
            BuildPeakCeiling(interpolatedLUT, highestCalibratable, finalLUTPoints, lutDescription);

            // WR GB plane.
            AddWTWSide(interpolatedLUT, highestCalibratable, finalLUTPoints, (bbIndex, xIndex, yIndex) => Colorspace.EncodeRGB_Index(bbIndex, xIndex, yIndex), lutDescription);

            // RW GR plane.
            AddWTWSide(interpolatedLUT, highestCalibratable, finalLUTPoints, (bbIndex, xIndex, yIndex) => Colorspace.EncodeRGB_Index(xIndex, bbIndex, yIndex), lutDescription);

            // RG WB plane.
            AddWTWSide(interpolatedLUT, highestCalibratable, finalLUTPoints, (bbIndex, xIndex, yIndex) => Colorspace.EncodeRGB_Index(xIndex, yIndex, bbIndex), lutDescription);

            AddWTWCorner(interpolatedLUT, highestCalibratable, finalLUTPoints, (bbIndex, rampIndex) => Colorspace.EncodeRGB_Index(rampIndex, bbIndex, bbIndex), lutDescription);
            AddWTWCorner(interpolatedLUT, highestCalibratable, finalLUTPoints, (bbIndex, rampIndex) => Colorspace.EncodeRGB_Index(bbIndex, rampIndex, bbIndex), lutDescription);
            AddWTWCorner(interpolatedLUT, highestCalibratable, finalLUTPoints, (bbIndex, rampIndex) => Colorspace.EncodeRGB_Index(bbIndex, bbIndex, rampIndex), lutDescription);

            // Add the whites row.
            AddWTW_Ramp(interpolatedLUT, highestCalibratable, finalLUTPoints, lutDescription);


            // Final fill in of the ABWhite region.
            FillInMissingWTW(interpolatedLUT, finalLUTPoints, lutDescription);
        }

        // This fill up method is better than the window shade for overly dark areas above white.
        //
        // The anchor (ex. the 100% patch) anchors the cube above white.
        //
        // The vector gain alpha is the ratio of the anchor to the maximum set point.
        //
        // Every point on the outer faces of the cube is drawn down by that gain onto the faces
        // through the anchor, interpolated there, and scaled back up by the same gain.
        private static void BuildPeakCeiling(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                                     ushort brightestSetPoint,
                                                     ushort[] finalLUTPoints,
                                                     LUT_Description lutDescription)
        {
            // The scale is taken as having at least one set point above Perc0_Bit, because the
            // gain divides by (maxSetPoint - Perc0_Bit).
            ushort maxSetPoint = finalLUTPoints.Max();
            var brightestPerceived = Utility.GetPercentActualFromBit(maxSetPoint, lutDescription.Is8Bit);
            var anchorPerceived = Utility.GetPercentActualFromBit(brightestSetPoint, lutDescription.Is8Bit);

            // PERC0 is black, based, not measured as 0.
            var vectorGain_Alpha = (double)(brightestSetPoint - lutDescription.Perc0_Bit) / (double)(maxSetPoint - lutDescription.Perc0_Bit);

            ushort perc0_Bit = lutDescription.Perc0_Bit;
            double perc0_Value = lutDescription.Perc0_Value;

            // Only codes at or above black take part. Codes below Perc0_Bit are never scaled,
            // because the scaling pivots on black.
            var ramps = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit).ToList();
            // This is a copy of only the entries on the three planes through the anchor, so the
            // spline below samples points at the anchor level and nothing above it.
            Dictionary<ulong, Interpolation_LUT_Point> blackLineLUT = new Dictionary<ulong, Interpolation_LUT_Point>();
            foreach (ulong lutKey in interpolatedLUT.Keys)
            {
                ushort keyRed, keyGreen, keyBlue;
                Colorspace.DecodeIndexRGB(lutKey, out keyRed, out keyGreen, out keyBlue);
                // An entry is kept if any one channel sits exactly on the anchor, so the full
                // surface of the anchor cube is included.
                if (keyRed == brightestSetPoint || keyGreen == brightestSetPoint || keyBlue == brightestSetPoint)
                {
                    blackLineLUT.Add(lutKey, interpolatedLUT[lutKey]);
                }
            }

            // Go through every possibility above the anchor and move it down.
            // [xIndex][yIndex][zIndex]
            foreach (var xIndex in ramps)
            {
                foreach (var yIndex in ramps)
                {
                    foreach (var zIndex in ramps)
                    {
                        // A point is processed only when at least one channel equals the maximum
                        // set point, so that it lies on an outer face.
                        bool isSourceIndexX = xIndex == maxSetPoint;
                        bool isSourceIndexY = yIndex == maxSetPoint;
                        bool isSourceIndexZ = zIndex == maxSetPoint;

                        // No channel may fall between the anchor and the maximum. This keeps work
                        // to the outer face itself and skips interior points above the anchor.
                        bool isNotAbAnchor_x = xIndex <= brightestSetPoint && xIndex >= lutDescription.Perc0_Bit || isSourceIndexX;
                        bool isNotAbAnchor_y = yIndex <= brightestSetPoint && yIndex >= lutDescription.Perc0_Bit || isSourceIndexY;
                        bool isNotAbAnchor_z = zIndex <= brightestSetPoint && zIndex >= lutDescription.Perc0_Bit || isSourceIndexZ;

                        // The && binds before ||, so this skips a point when no channel is at the
                        // maximum or any channel sits strictly between the anchor and the maximum.
                        if (isSourceIndexX == false &&
                            isSourceIndexY == false &&
                            isSourceIndexZ == false ||
                            isNotAbAnchor_x == false ||
                            isNotAbAnchor_y == false ||
                            isNotAbAnchor_z == false)
                        {
                            continue;
                        }

                        // This shrinks the point toward black by alpha so it lands on the anchor
                        // face. Example: 1023 becomes (1023 - 64) · 0.913 + 64 ≈ 940.
                        double destX = (xIndex - perc0_Bit) * vectorGain_Alpha + perc0_Bit;
                        double destY = (yIndex - perc0_Bit) * vectorGain_Alpha + perc0_Bit;
                        double destZ = (zIndex - perc0_Bit) * vectorGain_Alpha + perc0_Bit;

                        Tuple<double, Interpolation_LUT_Point> corner1, corner2, corner3, corner4, corner5, corner6, corner7, corner8;
                        // The destination is rounded to whole codes, because the spline setup
                        // takes ushort indices.
                        FixedDimension_Adaptive3DSpline.SetupInterpolation(blackLineLUT, (ushort)Math.Round(destX), (ushort)Math.Round(destY),
                            (ushort)Math.Round(destZ), ramps.ToArray(), out corner1, out corner2, out corner3, out corner4, out corner5, out corner6, out corner7, out corner8);

                        // With throwOnMissPoint false, a missing corner does not abort the whole
                        // fill.
                        var lutResult = Adaptive3dSpline.InterpolateValue(corner1, corner2, corner3, corner4, corner5, corner6, corner7, corner8, (ushort)Math.Round(destX), (ushort)Math.Round(destY), (ushort)Math.Round(destZ), throwOnMissPoint: false);

                        // This undoes the shrink on the output side, again measured from black.
                        // Because alpha < 1, the values grow: with Perc0_Value 0 and alpha 0.913,
                        // an output of 91.3 becomes 100.
                        double reverseR = ((lutResult.Red - perc0_Value) / vectorGain_Alpha) + perc0_Value;
                        double reverseG = ((lutResult.Green - perc0_Value) / vectorGain_Alpha) + perc0_Value;
                        double reverseB = ((lutResult.Blue - perc0_Value) / vectorGain_Alpha) + perc0_Value;

                        // The flag true is passed on every write in this file, so that
                        // CheckAddPoint can treat these points as forced writes.
                        Adaptive3dSpline.CheckAddPoint(interpolatedLUT, xIndex, yIndex, zIndex, reverseR, reverseG, reverseB, lutDescription, true);
                    }
                }
            }
        } // !BuildPeakCeiling()


        /// <summary>
        /// Add points to a side of the above white region bounded by the white ramp and one other ramp a.k.a "3 ramps"
        /// There are three instances of this process.
        /// </summary>
        private static void AddWTWSide(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                                ushort brightestSetPoint,
                                                ushort[] finalLUTPoints,
                                                Func<ushort, ushort, ushort, ulong> GetColorspaceIndex,
                                                LUT_Description lutDescription)
        {
            // Despite the names, colorsAboveAnchor holds black up to bit_100_Perc, and
            // colorsBelowAnchor holds the codes above bit_100_Perc.
            ushort maxSetPoint = finalLUTPoints.Max();
            var colorsAboveAnchor = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit && val <= lutDescription.bit_100_Perc).ToList();
            var colorsBelowAnchor = finalLUTPoints.Where(val => val > lutDescription.bit_100_Perc).ToList();

            // Max is always 100 percent.
            var orderedAnchorVals = colorsAboveAnchor.OrderBy(val => val);
            // None of these ordered and extreme values is read later in this method. The Min() and
            // Max() calls still throw if their list is empty.
            var orderedBelowAnchorVals = colorsBelowAnchor.OrderByDescending(val => val);
            var maxAnchorVal = colorsAboveAnchor.Max();
            var minAboveVal = colorsBelowAnchor.Min();

            // PERC0 is black, based, not measured as 0.
            ushort perc0_Bit = lutDescription.Perc0_Bit;

            double redResultValue = 0;
            double greenResultValue = 0;
            double blueResultValue = 0;
            // The two free channels run over black up to white, and the projected channel runs
            // over the codes above white.
            foreach (ushort anchor1Index in colorsAboveAnchor)
            {
                foreach (ushort anchor2Index in colorsAboveAnchor)
                {
                    foreach (ushort aboveIndex in colorsBelowAnchor)
                    {
                        // The line runs through the entry at the maximum and the entry at the
                        // pivot, with the same two other channels. Both keys must already exist,
                        // or the indexer throws KeyNotFoundException.
                        ulong sourceKey = GetColorspaceIndex(maxSetPoint, anchor1Index, anchor2Index);
                        ulong anchorsKey = GetColorspaceIndex(brightestSetPoint, anchor1Index, anchor2Index);
                        ulong finalKey = GetColorspaceIndex(aboveIndex, anchor1Index, anchor2Index);

                        // 1: Given three points (m, x1 y1) (m, x2 y2) (m, x3 y3)
                        // Extend the line out from (m,x1 y1) through (m, x3 y3)
                        // To finid the third point where it intersects with xmax.

                        // 2: Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                        // http://en.wikipedia.org/wiki/Line–plane_intersection
                        // d = -p_dot( n,p_co );
                        // t = -(p_dot( n,l_co ) + d) / p_dot( n,l_no );

                        // Find the slope of the 100_BRIGHT and the OVER_BRIGHT line, all of them,
                        // Use the highest and the lowest if you have to.
                        // 
                        // Adapted from 2D to 3D.
                        // Similar to InterpolateLUT.Solve()
                        redResultValue = Formulas.GetYonLine(aboveIndex, new PointD(maxSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].RedValue));
                        // This is a straight line through (pivot, value) and (max, value), read
                        // off at the target code. Each channel is fitted on its own.
                        greenResultValue = Formulas.GetYonLine(aboveIndex, new PointD(maxSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].GreenValue));
                        blueResultValue = Formulas.GetYonLine(aboveIndex, new PointD(maxSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].BlueValue));

                        // The delegate decides which channel is the projected one, so each of the
                        // three calls fills a different face.
                        Adaptive3dSpline.CheckAddPoint(interpolatedLUT, finalKey, redResultValue, greenResultValue, blueResultValue, lutDescription, true);
                    }
                }
            }
        } // !AddWTWSide()


        /// <summary>
        /// Extends the lines where two channels share one level and the third channel varies. The
        /// delegate picks which channel varies.
        /// </summary>
        private static void AddWTWCorner(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                                   ushort brightestSetPoint,
                                                   ushort[] finalLUTPoints,
                                                   Func<ushort, ushort, ulong> GetColorspaceIndex,
                                                   LUT_Description lutDescription)
        {
            // The same two-point line projection as AddWTWSide, but along one free channel.
            ushort maxSetPoint = finalLUTPoints.Max();
            var colorsAboveAnchor = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit && val <= lutDescription.bit_100_Perc).ToList();
            // Here the projected list starts just above white, so only points above the pivot
            // are written.
            var colorsBelowAnchor = finalLUTPoints.Where(val => val > lutDescription.bit_100_Perc).ToList();

            // Max is always 100 percent.
            var orderedAnchorVals = colorsAboveAnchor.OrderBy(val => val);
            var orderedBelowAnchorVals = colorsBelowAnchor.OrderByDescending(val => val);
            var maxAnchorVal = colorsAboveAnchor.Max();
            var minAboveVal = colorsBelowAnchor.Min();

            // PERC0 is black, based, not measured as 0.
            ushort perc0_Bit = lutDescription.bit_100_Perc;

            double redResultValue = 0;
            double greenResultValue = 0;
            double blueResultValue = 0;
            foreach (ushort corner in colorsAboveAnchor)
            {
                foreach (ushort topBottom in colorsBelowAnchor)
                {
                    ulong sourceKey = GetColorspaceIndex(maxSetPoint, corner);
                    ulong anchorsKey = GetColorspaceIndex(brightestSetPoint, corner);
                    ulong finalKey = GetColorspaceIndex(topBottom, corner);

                    // 1: Given three points (m, x1 y1) (m, x2 y2) (m, x3 y3)
                    // Extend the line out from (m,x1 y1) through (m, x3 y3)
                    // To finid the third point where it intersects with xmax.

                    // 2: Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                    // http://en.wikipedia.org/wiki/Line–plane_intersection
                    // d = -p_dot( n,p_co );
                    // t = -(p_dot( n,l_co ) + d) / p_dot( n,l_no );

                    // Find the slope of the 100_BRIGHT and the OVER_BRIGHT line, all of them,
                    // Use the highest and the lowest if you have to.
                    // 
                    // Adapted from 2D to 3D.
                    // Similar to InterpolateLUT.Solve()
                    redResultValue = Formulas.GetYonLine(topBottom, new PointD(maxSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].RedValue));
                    greenResultValue = Formulas.GetYonLine(topBottom, new PointD(maxSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].GreenValue));
                    blueResultValue = Formulas.GetYonLine(topBottom, new PointD(maxSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].BlueValue));

                    // Make whites from the whites added always add.
                    Adaptive3dSpline.CheckAddPoint(interpolatedLUT, finalKey, redResultValue, greenResultValue, blueResultValue, lutDescription, true);
                }
            }
        } // !AddWTWCorner()


        /// <summary>
        /// Extends the neutral grey axis above the pivot, using the two-point line through the
        /// neutral entries at the pivot and at the maximum.
        /// </summary>
        private static void AddWTW_Ramp(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                             ushort brightestSetPoint,
                                             ushort[] finalLUTPoints,
                                             LUT_Description lutDescription)
        {
            ushort maxSetPoint = finalLUTPoints.Max();
            var colorsAboveAnchor = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit && val <= lutDescription.bit_100_Perc).ToList();
            var colorsBelowAnchor = finalLUTPoints.Where(val => val > lutDescription.bit_100_Perc).ToList();

            // Max is always 100 percent.
            var orderedAnchorVals = colorsAboveAnchor.OrderBy(val => val);
            var orderedBelowAnchorVals = colorsBelowAnchor.OrderByDescending(val => val);
            var maxAnchorVal = colorsAboveAnchor.Max();
            var minAboveVal = colorsBelowAnchor.Min();

            // PERC0 is black, based, not measured as 0.
            ushort perc0_Bit = lutDescription.bit_100_Perc;

            double redResultValue = 0;
            double greenResultValue = 0;
            double blueResultValue = 0;

            // Both neutral entries must already be in the table, or the indexer throws.
            ulong sourceKey = Colorspace.EncodeRGB_Index(maxSetPoint, maxSetPoint, maxSetPoint);
            ulong anchorsKey = Colorspace.EncodeRGB_Index(brightestSetPoint, brightestSetPoint, brightestSetPoint);

            foreach (ushort topBottom in colorsBelowAnchor)
            {
                ulong finalKey = Colorspace.EncodeRGB_Index(topBottom, topBottom, topBottom);

                // 1: Given three points (m, x1 y1) (m, x2 y2) (m, x3 y3)
                // Extend the line out from (m,x1 y1) through (m, x3 y3)
                // To finid the third point where it intersects with xmax.

                // 2: Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                // http://en.wikipedia.org/wiki/Line–plane_intersection
                // d = -p_dot( n,p_co );
                // t = -(p_dot( n,l_co ) + d) / p_dot( n,l_no );

                // Find the slope of the 100_BRIGHT and the OVER_BRIGHT line, all of them,
                // Use the highest and the lowest if you have to.
                // 
                // Adapted from 2D to 3D.
                // Similar to InterpolateLUT.Solve()
                redResultValue = Formulas.GetYonLine(topBottom, new PointD(maxSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].RedValue));
                greenResultValue = Formulas.GetYonLine(topBottom, new PointD(maxSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].GreenValue));
                blueResultValue = Formulas.GetYonLine(topBottom, new PointD(maxSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(brightestSetPoint, interpolatedLUT[anchorsKey].BlueValue));

                Adaptive3dSpline.CheckAddPoint(interpolatedLUT, finalKey, redResultValue, greenResultValue, blueResultValue, lutDescription, true);
            }
        } // !AddWTW_Ramp()


        /// <summary>
        /// Fills whatever is still missing in the region above white with natural-neighbour
        /// interpolation, using nearby filled entries as the data.
        /// </summary>
        private static void FillInMissingWTW(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                            ushort[] finalLUTPoints,
                                            LUT_Description lutDescription)
        {
            // 2016-04-28
            // Using a stable seed like this causes us to use same random numbers each time
            // and produces a deterministic result each time. This is good.
            NaturalNeighborUtilities.rnd = new Random(3127329);
            // These locals are never read.
            ushort[] anchorVals = finalLUTPoints.Where(val => val < lutDescription.Perc0_Bit).ToArray();
            List<DelaunayVertex> nnPoints = new List<DelaunayVertex>();
            List<DelaunayVertex> neighborVertexList = new List<DelaunayVertex>();
            ushort numThreads = (ushort)Math.Min(Environment.ProcessorCount, 4);
            ushort[] finalRampVals = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit).ToArray();
            foreach (var xIndex in finalRampVals)
            {
                foreach(var yIndex in finalRampVals)
                {
                    foreach (var zIndex in finalRampVals)
                    {
                        // Only points where at least one channel is at or above white are
                        // considered.
                        if(xIndex < lutDescription.bit_100_Perc && yIndex < lutDescription.bit_100_Perc && zIndex < lutDescription.bit_100_Perc)
                        {
                            continue;
                        }
                        // Grab the LUT entry corresponding to the current triplet.
                        ulong colorspaceIndex = Colorspace.EncodeRGB_Index(xIndex, yIndex, zIndex);
                        // The sample positions are jittered by a small amount, 0.05, so the
                        // Delaunay step does not meet exactly co-planar grid points.
                        double rx = NaturalNeighborUtilities.GetRandomWiggle(xIndex, 0.05);
                        double ry = NaturalNeighborUtilities.GetRandomWiggle(yIndex, 0.05);
                        double rz = NaturalNeighborUtilities.GetRandomWiggle(zIndex, 0.05);

                        // If not in LUT, add to nnPoints list.
                        if (interpolatedLUT.ContainsKey(colorspaceIndex) == false)
                        {
                            nnPoints.Add(new DelaunayVertex()
                            {
                                inputVals = new double[] { rx, ry, rz },
                                outputVals = new double[3],
                            });
                        }
                        // If not empty, add to neighbors list.
                        else
                        {
                            // This is 63,63,63 in a 1024 code where 0 = 65.
                            if (xIndex >= lutDescription.bit_100_Perc ||
                                yIndex >= lutDescription.bit_100_Perc ||
                                zIndex >= lutDescription.bit_100_Perc ||
                                xIndex == yIndex && yIndex == zIndex)
                            {
                                // Don't use values that are very close to another valid data point.
                                // The value, ex. 65%, is caused to use the nn1 minimum filter and is
                                // not perfect, but it is good enough.
                                bool isNeighborTooClose = NaturalNeighborUtilities.IsNearEmptyPoint(interpolatedLUT, finalRampVals, xIndex, yIndex, zIndex, 2);

                                if (isNeighborTooClose)
                                {
                                    // Add to neighbors.
                                    neighborVertexList.Add(new DelaunayVertex()
                                    {
                                        inputVals = new double[] { rx, ry, rz },
                                        outputVals = new double[]
                                        {
                                            interpolatedLUT[colorspaceIndex].RedValue,
                                            interpolatedLUT[colorspaceIndex].GreenValue,
                                            interpolatedLUT[colorspaceIndex].BlueValue
                                        },
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // Perform natural neighbors interpolation with the created data structures.
            NaturalNeighbor3DSpline.DoNN_Interpolation(interpolatedLUT, finalLUTPoints, lutDescription, neighborVertexList.ToArray(), ref nnPoints);
        } // !FillInMissingWTW()

        /// <summary>
        /// Used when white itself is missing. It extrapolates the first grid level above
        /// bit_100_Perc from the line through the levels just below and at bit_100_Perc.
        /// </summary>
        private static void SetJustAboveForMissing100Perc(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                                            ushort[] finalLutPoints,
                                                            LUT_Description lutDescription)
        {
            ushort brightestSetPoint = lutDescription.bit_100_Perc;
            // Both Min() and Max() throw if no set point exists on that side.
            var lutSetPointAbove = finalLutPoints.Where(val => val > brightestSetPoint).Min();
            var lutSetPointBelow = finalLutPoints.Where(val => val < brightestSetPoint).Max();

            var ramps = finalLutPoints.Where(val => val >= lutDescription.Perc0_Bit).ToList();

            for (int xIndex = 0; xIndex < ramps.Count; xIndex++)
            {
                for (int yIndex = 0; yIndex < ramps.Count; yIndex++)
                {
                    for (int zIndex = 0; zIndex < ramps.Count; zIndex++)
                    {
                        // Find the three relationships that work.
                        bool isWhite = ramps[xIndex] == lutSetPointAbove && ramps[yIndex] == lutSetPointAbove && ramps[zIndex] == lutSetPointAbove;
                        bool aboveBelowBelow = ramps[xIndex] == lutSetPointAbove && ramps[yIndex] <= brightestSetPoint && ramps[zIndex] <= brightestSetPoint;
                        bool belowAboveBelow = ramps[yIndex] == lutSetPointAbove && ramps[xIndex] <= brightestSetPoint && ramps[zIndex] <= brightestSetPoint;
                        bool belowBelowAbove = ramps[zIndex] == lutSetPointAbove && ramps[xIndex] <= brightestSetPoint && ramps[yIndex] <= brightestSetPoint;

                        bool lastPass = ramps[xIndex] == lutSetPointAbove && ramps[yIndex] == lutSetPointAbove && ramps[zIndex] <= brightestSetPoint;
                        bool firstPass = ramps[yIndex] == lutSetPointAbove && ramps[zIndex] == lutSetPointAbove && ramps[xIndex] <= brightestSetPoint;
                        bool   secondPass = ramps[zIndex] == lutSetPointAbove && ramps[xIndex] == lutSetPointAbove && ramps[yIndex] <= brightestSetPoint;

                        // Give it preference if it has fewer things above.
                        double redResult = 0;
                        double greenResult = 0;
                        double blueResult = 0;

                        // Next Final Perc.
                        if (isWhite)
                        {
                            // These entries at bit_100_Perc and at the level below it must already
                            // exist, or the indexer throws.
                            ulong sourceKey = Colorspace.EncodeRGB_Index(brightestSetPoint, brightestSetPoint, brightestSetPoint);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(lutSetPointBelow, lutSetPointBelow, lutSetPointBelow);

                            // Extend the line out from (m,x1 y1) through (m, x3 y3)
                            // To find the third point where it intersects with xmax.
                            // Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                            redResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }
                        else if (firstPass)
                        {
                            // RB
                            ulong sourceKey = Colorspace.EncodeRGB_Index(ramps[xIndex], brightestSetPoint, brightestSetPoint);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(ramps[xIndex], lutSetPointBelow, lutSetPointBelow);

                            // Extend the line out from (m,x1 y1) through (m, x3 y3)
                            // To find the third point where it intersects with xmax.
                            // Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                            redResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }
                        else if (secondPass)
                        {
                            // GR
                            ulong sourceKey = Colorspace.EncodeRGB_Index(brightestSetPoint, ramps[yIndex], brightestSetPoint);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(lutSetPointBelow, ramps[yIndex], lutSetPointBelow);

                            // Extend the line out from (m,x1 y1) through (m, x3 y3)
                            // To find the third point where it intersects with xmax.
                            // Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                            redResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }
                        else if (lastPass)
                        {
                            // BG
                            ulong sourceKey = Colorspace.EncodeRGB_Index(brightestSetPoint, brightestSetPoint, ramps[zIndex]);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(lutSetPointBelow, lutSetPointBelow, ramps[zIndex]);

                            // Extend the line out from (m,x1 y1) through (m, x3 y3)
                            // To find the third point where it intersects with xmax.
                            // Apply this formula to derive points xmin ymin, xmax y2, and xmin y4.
                            redResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(lutSetPointAbove, new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }
                        else if (aboveBelowBelow)
                        {
                            // RBB
                            ulong sourceKey = Colorspace.EncodeRGB_Index(brightestSetPoint, ramps[yIndex], ramps[zIndex]);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(lutSetPointBelow, ramps[yIndex], ramps[zIndex]);

                            // In the single-channel cases, the line is read at that channel's own
                            // code, which here is always lutSetPointAbove.
                            redResult = Formulas.GetYonLine(ramps[xIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(ramps[xIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(ramps[xIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }
                        else if (belowAboveBelow)
                        {
                            // RBB
                            ulong sourceKey = Colorspace.EncodeRGB_Index(ramps[xIndex], brightestSetPoint, ramps[zIndex]);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(ramps[xIndex], lutSetPointBelow, ramps[zIndex]);

                            redResult = Formulas.GetYonLine(ramps[yIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(ramps[yIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(ramps[yIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }
                        else if (belowBelowAbove)
                        {
                            // RBB
                            ulong sourceKey = Colorspace.EncodeRGB_Index(ramps[xIndex], ramps[yIndex], brightestSetPoint);
                            ulong anchorsKey = Colorspace.EncodeRGB_Index(ramps[xIndex], ramps[yIndex], lutSetPointBelow);

                            redResult = Formulas.GetYonLine(ramps[zIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].RedValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].RedValue));
                            greenResult = Formulas.GetYonLine(ramps[zIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].GreenValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].GreenValue));
                            blueResult = Formulas.GetYonLine(ramps[zIndex], new PointD(brightestSetPoint, interpolatedLUT[sourceKey].BlueValue), new PointD(lutSetPointBelow, interpolatedLUT[anchorsKey].BlueValue));
                        }

                        // A point with none of these shapes is left untouched. The zeroed results
                        // are never written.
                        if (isWhite || 
                            aboveBelowBelow || 
                            belowAboveBelow || 
                            belowBelowAbove ||
                            lastPass || 
                            secondPass || 
                            firstPass)
                        {
                            // Make only if not attempted in previous operations.
                            Adaptive3dSpline.CheckAddPoint(interpolatedLUT, ramps[xIndex], ramps[yIndex], ramps[zIndex], redResult, greenResult, blueResult, lutDescription, true);
                        }
                    } // !zIndex
                } // !yIndex
            } // !xIndex
        } // !SetJustAboveForMissing100Perc()

        /// <summary>
        /// Fill out the above white peak with Vector Gain.
        /// <para>This is a much better result than the window shade.</para>
        /// </summary>
        /// <param name="interpolatedLUT"></param>
        /// <param name="finalLUTPoints"></param>
        /// <param name="lutDescription"></param>
        public static void FillOutAboveWhiteVector(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
                                                   ushort[] finalLUTPoints,
                                                   LUT_Description lutDescription)
        {
            // This vector variant is not called from FillOutAboveWhite. It treats each point above
            // the calibrated limit as a scaled-up copy of a point on the calibrated cube surface.
            ushort maxCalibrated = lutDescription.MaxCalibratedPointIndex;
            ushort perc0_Bit = lutDescription.Perc0_Bit;
            double perc0_Value = lutDescription.Perc0_Value;

            // Establish the pivot point that will be the white winow for the above white area.
            ushort brightestSetPoint = finalLUTPoints.Where(val => val <= maxCalibrated).Max();

            ushort highestCalibratable = lutDescription.MaxCalibratedPointIndex;

            ushort[] ramps = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit).OrderBy(val => val).ToArray();
            Interpolation_LUT_Point wX;
            Interpolation_LUT_Point tX;
            Point3D maxWhiteXYZ = new Point3D(perc0_Bit, perc0_Bit, perc0_Bit);

            foreach (var r in ramps)
            {
                foreach (var g in ramps)
                {
                    foreach (var b in ramps)
                    {
                        // Points fully inside the calibrated cube keep their values.
                        if (r <= highestCalibratable && g <= highestCalibratable && b <= highestCalibratable)
                        {
                            // We are fitting one point at a time, alternating directions, using and path we need.
                            continue;
                        }

                        Point3D destRGB = new Point3D(r, g, b);

                        // Which has the highest ratio to the anchor color.
                        double compareRatio = (double)(Math.Max(r, Math.Max(g, b)) - perc0_Bit) / (double)(maxCalibrated - perc0_Bit);
                        double x = (r - perc0_Bit) / compareRatio + perc0_Bit;
                        double y = (g - perc0_Bit) / compareRatio + perc0_Bit;
                        double z = (b - perc0_Bit) / compareRatio + perc0_Bit;
                        double brightRatio = (double)(Math.Max(r, Math.Max(g, b)) - perc0_Bit) / (double)(brightestSetPoint - perc0_Bit);
                        Point3D sourceColor = new Point3D(x, y, z);
                        // Dividing by the ratio puts at least one channel on maxCalibrated. If
                        // none lands there within tolerance, the else branch below throws.
                        if (MathNet.Numerics.Precision.AlmostEqual(x, maxCalibrated, 6))
                        {
                            // The bracketing grid values for the other two channels pick the four
                            // corners for the bilinear plane.
                            var nearsG = GetRangedVals(ramps, y);
                            var nearsB = GetRangedVals(ramps, z);

                            var ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[0], nearsB[0])];
                            var ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[0], nearsB[1])];
                            var ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[1], nearsB[0])];
                            var ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[1], nearsB[1])];

                            wX = CubeUtility.Interpolate_GB_Plane(ltgLB, ltgHB, ltgLH, ltgHH, y, z);

                            // The brackets are recomputed with the same inputs, so they repeat the
                            // values found above.
                            nearsG = GetRangedVals(ramps, y);
                            nearsB = GetRangedVals(ramps, z);

                            ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(brightestSetPoint, nearsG[0], nearsB[0])];
                            ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(brightestSetPoint, nearsG[0], nearsB[1])];
                            ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(brightestSetPoint, nearsG[1], nearsB[0])];
                            ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(brightestSetPoint, nearsG[1], nearsB[1])];

                            tX = CubeUtility.Interpolate_GB_Plane(ltgLB, ltgHB, ltgLH, ltgHH, y, z);
                        }
                        else if (MathNet.Numerics.Precision.AlmostEqual(y, maxCalibrated, 6))
                        {
                            var nearsR = GetRangedVals(ramps, x);
                            var nearsB = GetRangedVals(ramps, z);

                            var ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], maxCalibrated, nearsB[0])];
                            var ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], maxCalibrated, nearsB[1])];
                            var ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], maxCalibrated, nearsB[0])];
                            var ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], maxCalibrated, nearsB[1])];

                            wX = CubeUtility.Interpolate_RB_Plane(ltgLB, ltgHB, ltgLH, ltgHH, x, z);

                            nearsR = GetRangedVals(ramps, x);
                            nearsB = GetRangedVals(ramps, z);

                            ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], brightestSetPoint, nearsB[0])];
                            ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], brightestSetPoint, nearsB[1])];
                            ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], brightestSetPoint, nearsB[0])];
                            ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], brightestSetPoint, nearsB[1])];

                            tX = CubeUtility.Interpolate_RB_Plane(ltgLB, ltgHB, ltgLH, ltgHH, x, z);
                        }
                        else if (MathNet.Numerics.Precision.AlmostEqual(z, maxCalibrated, 6))
                        {
                            var nearsR = GetRangedVals(ramps, x);
                            var nearsG = GetRangedVals(ramps, y);

                            var ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], nearsG[0], maxCalibrated)];
                            var ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], nearsG[1], maxCalibrated)];
                            var ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], nearsG[0], maxCalibrated)];
                            var ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], nearsG[1], maxCalibrated)];

                            wX = CubeUtility.Interpolate_RG_Plane(ltgLB, ltgHB, ltgLH, ltgHH, x, y);

                            nearsR = GetRangedVals(ramps, x);
                            nearsG = GetRangedVals(ramps, y);

                            ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], nearsG[0], brightestSetPoint)];
                            ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], nearsG[1], brightestSetPoint)];
                            ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], nearsG[0], brightestSetPoint)];
                            ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], nearsG[1], brightestSetPoint)];

                            tX = CubeUtility.Interpolate_RG_Plane(ltgLB, ltgHB, ltgLH, ltgHH, x, y);
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("scalar", "Scaling value did not land on cube surface.");
                        }

                        // Find the distance scaling between the points.
                        var distBlack = Formulas.LineDistance(new Point3D(x, y, z), sourceColor);
                        var distDest = Formulas.LineDistance(new Point3D(r, g, b), sourceColor);

                        // Project the value.
                        double redVal = wX.RedValue;
                        double greenVal = wX.GreenValue;
                        double blueVal = wX.BlueValue;
                        if (MathNet.Numerics.Precision.AlmostEqual(distBlack, 0) == false)
                        {
                            redVal = Formulas.GetYonLine(distDest, new PointD(distBlack, wX.RedValue), new PointD(0, tX.RedValue));
                            greenVal = Formulas.GetYonLine(distDest, new PointD(distBlack, wX.GreenValue), new PointD(0, tX.GreenValue));
                            blueVal = Formulas.GetYonLine(distDest, new PointD(distBlack, wX.BlueValue), new PointD(0, tX.BlueValue));
                        }
                        else
                        {
                            // The black line appears to be the peak, just scale up by the vactor.
                            redVal = ((wX.RedValue - perc0_Value) * compareRatio + perc0_Value);
                            greenVal = ((wX.GreenValue - perc0_Value) * compareRatio + perc0_Value);
                            blueVal = ((wX.BlueValue - perc0_Value) * compareRatio + perc0_Value);
                        }

                        // Clip it at 100 perc.
                        redVal = Math.Min(redVal, 100);
                        greenVal = Math.Min(greenVal, 100);
                        blueVal = Math.Min(blueVal, 100);

                        Adaptive3dSpline.CheckAddPoint(interpolatedLUT, r, g, b, redVal, greenVal, blueVal, lutDescription, true);

                        // Make values which have not explicitly been fit win out over the nn3 prediction.
                        ulong key = Colorspace.EncodeRGB_Index(r, g, b);
                        // The value is written again after CheckAddPoint, so this result replaces
                        // any value already stored for the key.
                        interpolatedLUT[key].UpdateValues(new RGB_Lut_Triplet(redVal, greenVal, blueVal));
                    }
                }
            }
        } // !FillOutAboveWhiteVector()

        /// <summary>
        /// Mirror the above white fist vector, then use a three point curve.
        /// <para>Fun thing this!</para>
        /// </summary>
        /// <param name="interpolatedLUT"></param>
        /// <param name="finalLUTPoints"></param>
        /// <param name="maxCalibrated"></param>
        /// <param name="targetInfo"></param>
        public static void MirrorAboveWhiteVector(Dictionary<ulong, CubeLUT_Point> interpolatedLUT,
                                                   ushort[] finalLUTPoints,
                                                   ushort maxCalibrated,
                                                   TargetingInfo targetInfo)
        {
            var perc0_Value = targetInfo.Perc0_Value;

            // Establish the pivot point that will be the white winow for the above white area.
            ushort brightestSetPoint = finalLUTPoints.Where(val => val <= maxCalibrated).Max();

            ushort highestCalibratable = maxCalibrated;

            ushort[] ramps = finalLUTPoints.Where(val => val >= targetInfo.Perc0_Bit).OrderBy(val => val).ToArray();
            Interpolation_LUT_Point wX;
            Point3D maxWhiteXYZ = new Point3D(targetInfo.Perc0_Bit, targetInfo.Perc0_Bit, targetInfo.Perc0_Bit);

            foreach (var r in ramps)
            {
                foreach (var g in ramps)
                {
                    foreach (var b in ramps)
                    {
                        if (r <= highestCalibratable && g <= highestCalibratable && b <= highestCalibratable)
                        {
                            // We are fitting one point at a time, alternating directions, using and path we need.
                            continue;
                        }

                        Point3D destRGB = new Point3D(r, g, b);

                        var largest = Math.Max(r, Math.Max(g, b));
                        var compareRatio = (double)(largest - targetInfo.Perc0_Bit) / (double)(maxCalibrated - targetInfo.Perc0_Bit);
                        double x = (r - targetInfo.Perc0_Bit) / compareRatio + targetInfo.Perc0_Bit;
                        double y = (g - targetInfo.Perc0_Bit) / compareRatio + targetInfo.Perc0_Bit;
                        double z = (b - targetInfo.Perc0_Bit) / compareRatio + targetInfo.Perc0_Bit;
                        // Here AlmostEqual uses its default tolerance, not the 6-place precision
                        // used in FillOutAboveWhiteVector.
                        if (MathNet.Numerics.Precision.AlmostEqual(x, maxCalibrated))
                        {
                            var nearsG = GetRangedVals(ramps, y);
                            var nearsB = GetRangedVals(ramps, z);

                            var ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[0], nearsB[0])];
                            var ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[0], nearsB[1])];
                            var ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[1], nearsB[0])];
                            var ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(maxCalibrated, nearsG[1], nearsB[1])];

                            wX = CubeUtility.Interpolate_GB_Plane(ltgLB, ltgHB, ltgLH, ltgHH, y, z);
                        }
                        else if (MathNet.Numerics.Precision.AlmostEqual(y, maxCalibrated))
                        {
                            var nearsR = GetRangedVals(ramps, x);
                            var nearsB = GetRangedVals(ramps, z);

                            var ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], maxCalibrated, nearsB[0])];
                            var ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], maxCalibrated, nearsB[1])];
                            var ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], maxCalibrated, nearsB[0])];
                            var ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], maxCalibrated, nearsB[1])];

                            wX = CubeUtility.Interpolate_RB_Plane(ltgLB, ltgHB, ltgLH, ltgHH, x, z);
                        }
                        else if (MathNet.Numerics.Precision.AlmostEqual(z, maxCalibrated))
                        {
                            var nearsR = GetRangedVals(ramps, x);
                            var nearsG = GetRangedVals(ramps, y);

                            var ltgLB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], nearsG[0], maxCalibrated)];
                            var ltgHB = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[0], nearsG[1], maxCalibrated)];
                            var ltgLH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], nearsG[0], maxCalibrated)];
                            var ltgHH = interpolatedLUT[Colorspace.EncodeRGB_Index(nearsR[1], nearsG[1], maxCalibrated)];

                            wX = CubeUtility.Interpolate_RG_Plane(ltgLB, ltgHB, ltgLH, ltgHH, x, y);
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("scalar", "Scaling value did not land on cube surface.");
                        }

                        ulong key = Colorspace.EncodeRGB_Index(r, g, b);
                        if (interpolatedLUT.ContainsKey(key))
                        {
                            interpolatedLUT[key].SetRGB_Triplet(wX.RedValue, wX.GreenValue, wX.BlueValue);
                            // The entry is marked as manually set after it is overwritten.
                            interpolatedLUT[key].IsManualSet = true;
                        }
                    }
                }
            }
        } // !MirrorAboveWhiteVector()

        /// <summary>
        /// Get the important values.  Given 2, 3, 5, 6, 9 get all of the obove white values.
        /// </summary>
        /// <param name="available"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private static List<ushort> GetRangedVals(IList<ushort> available, double target)
        {
            List<ushort> retList = new List<ushort>();
            ushort[] arr = available.ToArray();
            // The loop stops one short of the end so that i + 1 stays in range. The last value is
            // checked separately after the loop.
            for (int i = 0; i < arr.Length - 1; i++)
            {
                if (ExtensionMethods.AlmostEqual(target, arr[i]))
                {
                    return new List<ushort>() { arr[i], arr[i] };
                }

                if (arr[i] < target && target < arr[i + 1])
                {
                    return new List<ushort>() { arr[i], arr[i + 1] };
                }
            }
            if (ExtensionMethods.AlmostEqual(target, arr.Last()))
            {
                return new List<ushort>() { arr.Last(), arr.Last() };
            }

            // A target below the first value or above the last throws, as does an empty list
            // through First().
            throw new ArgumentOutOfRangeException("target", string.Format("Not in rage {0}, {1}", arr.First(), arr.Last()));
        }

    } // !WTW_Fill
} // !namespace
