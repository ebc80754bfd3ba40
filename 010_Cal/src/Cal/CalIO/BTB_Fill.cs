/*
 * Fills the interpolated LUT for grid nodes with components below lutDescription.Perc0_Bit,
 * working from nodes at or above it. FillOutBelowBlack is the only public entry and runs the steps
 * in a fixed order, each reading entries an earlier one wrote. If Perc0_Bit is not a grid point,
 * SetJustBelowForMissing0Perc first extrapolates the nodes at the largest grid point below it.
 * Build0Floor then writes nodes with a 0 component, and the side, corner and ramp passes
 * interpolate lines between 0 and the darkest set point. FillInMissingBTB hands what is still
 * absent to natural-neighbour interpolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    internal static class BTB_Fill
    {
        /// <summary>
        /// Gives each node with a component at lastPoint (the largest grid point below Perc0_Bit) a
        /// value by extending the straight line from Perc0_Bit through firstPastPoint (the smallest
        /// grid point above it) back to lastPoint. Only nodes whose other components are lastPoint
        /// or at or above Perc0_Bit are handled; nodes with anything darker stay absent for later
        /// steps. The dictionary must already hold entries keyed at Perc0_Bit coordinates, even
        /// though Perc0_Bit is not in finalLutPoints, or the indexer throws KeyNotFoundException.
        /// </summary>
        private static void SetJustBelowForMissing0Perc(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] finalLutPoints,
            LUT_Description lutDescription)
        {
            var bit_0_Perc = lutDescription.Perc0_Bit;
            // Max and Min throw InvalidOperationException when no grid point lies below, or above,
            // Perc0_Bit, so both sides must be populated.
            var lastPoint = finalLutPoints.Where(val => val < bit_0_Perc).Max();
            var firstPastPoint = finalLutPoints.Where(val => val > bit_0_Perc).Min();

            foreach (var rVal in finalLutPoints)
                foreach (var gVal in finalLutPoints)
                    foreach (var bVal in finalLutPoints)
                    {
                        bool rPixelCheck = rVal == lastPoint;
                        bool gPixelCheck = gVal == lastPoint;
                        bool bPixelCheck = bVal == lastPoint;

                        // Single-axis cases: this component sits at lastPoint and the other two
                        // are at or above Perc0_Bit, so the line runs along this axis with the
                        // other two held fixed. Example with grid {0, 12, 20, 40} and Perc0_Bit
                        // 16: node (12, 40, 20) takes the red case and reads (16, 40, 20) and (20,
                        // 40, 20), evaluated at red 12.
                        bool rValMeetsBlackPoint = rPixelCheck && gVal >= bit_0_Perc && !(bVal < bit_0_Perc);
                        bool gValMeetsBlackPoint = gPixelCheck && rVal >= bit_0_Perc && !(bVal < bit_0_Perc);
                        bool bValMeetsBlackPoint = bPixelCheck && rVal >= bit_0_Perc && !(gVal < bit_0_Perc);

                        // Two-component cases: the other two components both sit at lastPoint and
                        // this one is at or above Perc0_Bit, so the line runs along that
                        // two-channel diagonal with this component fixed; (40, 12, 12) reads (40,
                        // 16, 16) and (40, 20, 20). These cannot overlap the single-axis cases,
                        // since a component at or above Perc0_Bit never equals lastPoint.
                        bool rValMeetsBlackPointForTripleMatchedPixel = gVal == lastPoint && bVal == lastPoint && !(rVal < bit_0_Perc);
                        bool gValMeetsBlackPointForTripleMatchedPixel = bVal == lastPoint && rVal == lastPoint && !(gVal < bit_0_Perc);
                        bool bValMeetsBlackPointForTripleMatchedPixel = rVal == lastPoint && gVal == lastPoint && !(bVal < bit_0_Perc);

                        double resultR = 0;
                        double resultG = 0;
                        double resultB = 0;
                        // Neutral node at lastPoint on all three: extrapolated along the grey
                        // diagonal from the Perc0_Bit and firstPastPoint neutral nodes; rVal
                        // stands for all three since they are equal.
                        if (rPixelCheck && gPixelCheck && bPixelCheck)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(bit_0_Perc, bit_0_Perc, bit_0_Perc);
                            var index0 = Colorspace.EncodeRGB_Index(firstPastPoint, firstPastPoint, firstPastPoint);

                            resultR = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }
                        else if (rValMeetsBlackPointForTripleMatchedPixel)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(rVal, bit_0_Perc, bit_0_Perc);
                            var index0 = Colorspace.EncodeRGB_Index(rVal, firstPastPoint, firstPastPoint);

                            resultR = Formulas.GetYonLine(gVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(gVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(gVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }
                        else if (gValMeetsBlackPointForTripleMatchedPixel)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(bit_0_Perc, gVal, bit_0_Perc);
                            var index0 = Colorspace.EncodeRGB_Index(firstPastPoint, gVal, firstPastPoint);

                            resultR = Formulas.GetYonLine(bVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(bVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(bVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }
                        else if (bValMeetsBlackPointForTripleMatchedPixel)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(bit_0_Perc, bit_0_Perc, bVal);
                            var index0 = Colorspace.EncodeRGB_Index(firstPastPoint, firstPastPoint, bVal);

                            resultR = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }
                        else if (rValMeetsBlackPoint)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(bit_0_Perc, gVal, bVal);
                            var index0 = Colorspace.EncodeRGB_Index(firstPastPoint, gVal, bVal);

                            resultR = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(rVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }
                        else if (gValMeetsBlackPoint)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(rVal, bit_0_Perc, bVal);
                            var index0 = Colorspace.EncodeRGB_Index(rVal, firstPastPoint, bVal);

                            resultR = Formulas.GetYonLine(gVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(gVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(gVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }
                        else if (bValMeetsBlackPoint)
                        {
                            var index00 = Colorspace.EncodeRGB_Index(rVal, gVal, bit_0_Perc);
                            var index0 = Colorspace.EncodeRGB_Index(rVal, gVal, firstPastPoint);

                            resultR = Formulas.GetYonLine(bVal, new PointD(bit_0_Perc, interpolatedLUT[index00].RedValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].RedValue));
                            resultG = Formulas.GetYonLine(bVal, new PointD(bit_0_Perc, interpolatedLUT[index00].GreenValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].GreenValue));
                            resultB = Formulas.GetYonLine(bVal, new PointD(bit_0_Perc, interpolatedLUT[index00].BlueValue),
                                new PointD(firstPastPoint, interpolatedLUT[index0].BlueValue));
                        }

                        // Only nodes matched by one of the seven cases are written; the zero
                        // results are never stored for the rest.
                        if ((rPixelCheck && gPixelCheck && bPixelCheck) | rValMeetsBlackPoint | gValMeetsBlackPoint | bValMeetsBlackPoint | rValMeetsBlackPointForTripleMatchedPixel | gValMeetsBlackPointForTripleMatchedPixel | bValMeetsBlackPointForTripleMatchedPixel)
                            Adaptive3dSpline.CheckAddPoint(interpolatedLUT, rVal, gVal, bVal, resultR, resultG, resultB, lutDescription, true);
                    }
        }

        /// <summary>
        /// Requires at least one grid point on each side of Perc0_Bit, or the LINQ Min and Max
        /// throw. darkestSetPoint is the darkest coordinate that already has values to interpolate
        /// from: Perc0_Bit when it is a grid point, otherwise lastPoint once
        /// SetJustBelowForMissing0Perc has filled it. Order matters: Build0Floor reads nodes at
        /// darkestSetPoint, and the side, corner and ramp passes read the 0 floor Build0Floor
        /// writes.
        /// </summary>
        public static void FillOutBelowBlack(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] finalLUTPoints,
            LUT_Description lutDescription)
        {
            var bit_0_Perc = lutDescription.Perc0_Bit;
            var firstPastPoint = finalLUTPoints.Where(val => val > bit_0_Perc).Min();
            var darkestSetPoint = bit_0_Perc;

            if (!lutDescription.FinalLutContainsBlack)
            {
                var lastPoint = finalLUTPoints.Where(val => val < bit_0_Perc).Max();
                SetJustBelowForMissing0Perc(interpolatedLUT, finalLUTPoints, lutDescription);
                darkestSetPoint = lastPoint;
            }

            Build0Floor(interpolatedLUT, darkestSetPoint, finalLUTPoints, lutDescription);
            AddBTBSide(interpolatedLUT, darkestSetPoint, finalLUTPoints, (bbIndex, xIndex, yIndex) => Colorspace.EncodeRGB_Index(bbIndex, xIndex, yIndex), lutDescription);//Y and Z
            AddBTBSide(interpolatedLUT, darkestSetPoint, finalLUTPoints, (bbIndex, xIndex, yIndex) => Colorspace.EncodeRGB_Index(xIndex, bbIndex, yIndex), lutDescription);//X and Z
            AddBTBSide(interpolatedLUT, darkestSetPoint, finalLUTPoints, (bbIndex, xIndex, yIndex) => Colorspace.EncodeRGB_Index(xIndex, yIndex, bbIndex), lutDescription);//X and Y

            // Corner passes: two components share one below-black value and the third is at or
            // above Perc0_Bit, one pass per channel that holds the upper value.
            AddBTBCorner(interpolatedLUT, darkestSetPoint, finalLUTPoints, (bbIndex, rampIndex) => Colorspace.EncodeRGB_Index(rampIndex, bbIndex, bbIndex), lutDescription);
            AddBTBCorner(interpolatedLUT, darkestSetPoint, finalLUTPoints, (bbIndex, rampIndex) => Colorspace.EncodeRGB_Index(bbIndex, rampIndex, bbIndex), lutDescription);
            AddBTBCorner(interpolatedLUT, darkestSetPoint, finalLUTPoints, (bbIndex, rampIndex) => Colorspace.EncodeRGB_Index(bbIndex, bbIndex, rampIndex), lutDescription);

            // Nodes with two or three unequal below-black components are reached by none of the
            // passes above and are left to FillInMissingBTB.
            AddBTB_Ramp(interpolatedLUT, darkestSetPoint, finalLUTPoints, lutDescription);

            FillInMissingBTB(interpolatedLUT, finalLUTPoints, lutDescription);
        }

        /// <summary>
        /// Writes nodes with at least one 0 component whose other components are at or above
        /// darkestSetPoint. Each copies the node with its zeros replaced by darkestSetPoint, lowers
        /// the channels that were zero by delta and clamps at 0. With darkestSetPoint 16, node (0,
        /// 100, 16) copies (16, 100, 16) and lowers red only; (0, 0, 0) copies (16, 16, 16) and
        /// lowers all three. When black is missing, the nodes copied from have components only at
        /// lastPoint or above Perc0_Bit, exactly what SetJustBelowForMissing0Perc filled.
        /// </summary>
        private static void Build0Floor(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort darkestSetPoint, ushort[] finalLUTPoints,
            LUT_Description lutDescription)
        {
            // delta is the percentage GetPercentActualFromBit gives for darkestSetPoint with its
            // third argument false.
            var delta = Utility.GetPercentActualFromBit(darkestSetPoint, lutDescription.Is8Bit, false);

            foreach (var rVal in finalLUTPoints)
                foreach (var gVal in finalLUTPoints)
                    foreach (var bVal in finalLUTPoints)
                    {
                        var rPixelCheck = rVal == 0;
                        var gPixelCheck = gVal == 0;
                        var bPixelCheck = bVal == 0;
                        // A component qualifies if it is 0 or at least darkestSetPoint; nodes with
                        // components strictly between are left to later passes.
                        var rValMeetsBlackPoint = rVal >= darkestSetPoint || rPixelCheck;
                        var gValMeetsBlackPoint = gVal >= darkestSetPoint || gPixelCheck;
                        var bValMeetsBlackPoint = bVal >= darkestSetPoint || bPixelCheck;

                        if ((rPixelCheck || gPixelCheck || bPixelCheck) && (rValMeetsBlackPoint && gValMeetsBlackPoint && bValMeetsBlackPoint))
                        {
                            var index = Colorspace.EncodeRGB_Index(rVal, gVal, bVal);

                            var useR = rPixelCheck ? darkestSetPoint : rVal;
                            var useG = gPixelCheck ? darkestSetPoint : gVal;
                            var useB = bPixelCheck ? darkestSetPoint : bVal;
                            var offsetIndex = Colorspace.EncodeRGB_Index(useR, useG, useB);

                            var offsetR = interpolatedLUT[offsetIndex].RedValue;
                            var offsetG = interpolatedLUT[offsetIndex].GreenValue;
                            var offsetB = interpolatedLUT[offsetIndex].BlueValue;

                            if (rPixelCheck) offsetR -= delta;
                            if (gPixelCheck) offsetG -= delta;
                            if (bPixelCheck) offsetB -= delta;

                            // Clamping keeps the subtraction from producing a negative output.
                            offsetR = Math.Max(0, offsetR);
                            offsetG = Math.Max(0, offsetG);
                            offsetB = Math.Max(0, offsetB);

                            Adaptive3dSpline.CheckAddPoint(interpolatedLUT, rVal, gVal, bVal, offsetR, offsetG, offsetB, lutDescription, true);
                        }
                    }
        }

        /// <summary>
        /// Fills nodes with exactly one component below Perc0_Bit, placed by GetColorspaceIndex,
        /// and the other two at or above it. Each value lies on the line from the 0 node to the
        /// darkestSetPoint node at the same other two coordinates, read at the below-black value.
        /// With the first lambda and darkestSetPoint 16, node (8, 40, 60) uses (0, 40, 60) and (16,
        /// 40, 60).
        /// </summary>
        private static void AddBTBSide(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort darkestSetPoint, ushort[] finalLUTPoints,
            Func<ushort, ushort, ushort, ulong> GetColorspaceIndex, LUT_Description lutDescription)
        {
            // Upper points are at or above Perc0_Bit, including it when it is a grid point; lower
            // points are strictly below.
            var upperSidePoints = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit).ToList();
            var lowerSidePoints = finalLUTPoints.Where(val => val < lutDescription.Perc0_Bit).ToList();
            var upperSidePointsAscending = upperSidePoints.OrderBy(val => val);
            var lowerSidePointsAscending = lowerSidePoints.OrderByDescending(val => val);

            var hasFloor = upperSidePoints.Contains(lutDescription.Perc0_Bit);
            var lowestLimitedPoint = upperSidePoints.First();
            var highestBTBPoint = lowerSidePoints.First();
            var floorVal = lutDescription.Perc0_Bit;

            double R;
            double G;
            double B;
            foreach (var xVal in upperSidePoints)
                foreach (var yVal in upperSidePoints)
                    foreach (var zVal in lowerSidePoints)
                    {
                        // The 0 node exists because Build0Floor accepts any node whose nonzero
                        // components are at or above darkestSetPoint, which every upper point is.
                        var index00 = GetColorspaceIndex(0, xVal, yVal);
                        var index0 = GetColorspaceIndex(darkestSetPoint, xVal, yVal);
                        var index = GetColorspaceIndex(zVal, xVal, yVal);

                        R = Formulas.GetYonLine(zVal, new PointD(0, interpolatedLUT[index00].RedValue), new PointD(darkestSetPoint, interpolatedLUT[index0].RedValue));
                        G = Formulas.GetYonLine(zVal, new PointD(0, interpolatedLUT[index00].GreenValue), new PointD(darkestSetPoint, interpolatedLUT[index0].GreenValue));
                        B = Formulas.GetYonLine(zVal, new PointD(0, interpolatedLUT[index00].BlueValue), new PointD(darkestSetPoint, interpolatedLUT[index0].BlueValue));
                        Adaptive3dSpline.CheckAddPoint(interpolatedLUT, index, R, G, B, lutDescription, true);
                    }
        }

        /// <summary>
        /// Fills nodes where two components share one below-black value and the third is at or
        /// above Perc0_Bit, interpolating between the node with both at 0 (written by Build0Floor)
        /// and both at darkestSetPoint. With the first lambda and darkestSetPoint 16, node (40, 8,
        /// 8) uses (40, 0, 0) and (40, 16, 16).
        /// </summary>
        private static void AddBTBCorner(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort darkestSetPoint, ushort[] finalLUTPoints,
            Func<ushort, ushort, ulong> GetColorspaceIndex, LUT_Description lutDescription)
        {
            var upperSidePoints = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit).ToList();
            var lowerSidePoints = finalLUTPoints.Where(val => val < lutDescription.Perc0_Bit).ToList();
            var upperSidePointsAscending = upperSidePoints.OrderBy(val => val);
            var lowerSidePointsAscending = lowerSidePoints.OrderByDescending(val => val);

            var hasFloor = upperSidePoints.Contains(lutDescription.Perc0_Bit);
            var lowestLimitedPoint = upperSidePoints.First();
            var highestBTBPoint = lowerSidePoints.First();
            var floorVal = lutDescription.Perc0_Bit;

            double R;
            double G;
            double B;
            foreach (var xVal in upperSidePoints)
                foreach (var zVal in lowerSidePoints)
                {
                    var index00 = GetColorspaceIndex(0, xVal);
                    var index0 = GetColorspaceIndex(darkestSetPoint, xVal);
                    var index = GetColorspaceIndex(zVal, xVal);

                    R = Formulas.GetYonLine(zVal, new PointD(0, interpolatedLUT[index00].RedValue), new PointD(darkestSetPoint, interpolatedLUT[index0].RedValue));
                    G = Formulas.GetYonLine(zVal, new PointD(0, interpolatedLUT[index00].GreenValue), new PointD(darkestSetPoint, interpolatedLUT[index0].GreenValue));
                    B = Formulas.GetYonLine(zVal, new PointD(0, interpolatedLUT[index00].BlueValue), new PointD(darkestSetPoint, interpolatedLUT[index0].BlueValue));
                    Adaptive3dSpline.CheckAddPoint(interpolatedLUT, index, R, G, B, lutDescription, true);
                }
        }

        /// <summary>
        /// Fills the neutral node for each grid point below Perc0_Bit from the line between (0, 0,
        /// 0) and the darkestSetPoint neutral node; (0, 0, 0) was written by Build0Floor as that
        /// neutral node minus delta on each channel.
        /// </summary>
        private static void AddBTB_Ramp(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort darkestSetPoint, ushort[] finalLUTPoints,
            LUT_Description lutDescription)
        {
            var upperSidePoints = finalLUTPoints.Where(val => val >= lutDescription.Perc0_Bit).ToList();
            var lowerSidePoints = finalLUTPoints.Where(val => val < lutDescription.Perc0_Bit).ToList();
            var upperSidePointsAscending = upperSidePoints.OrderBy(val => val);
            var lowerSidePointsAscending = lowerSidePoints.OrderByDescending(val => val);

            var hasFloor = upperSidePoints.Contains(lutDescription.Perc0_Bit);
            var lowestLimitedPoint = upperSidePoints.First();
            var highestBTBPoint = lowerSidePoints.First();
            var floorVal = lutDescription.Perc0_Bit;

            double R;
            double G;
            double B;
            var index00 = Colorspace.EncodeRGB_Index(0, 0, 0);
            var index0 = Colorspace.EncodeRGB_Index(darkestSetPoint, darkestSetPoint, darkestSetPoint);
            foreach (var sigVal in lowerSidePoints)
            {
                var index = Colorspace.EncodeRGB_Index(sigVal, sigVal, sigVal);
                R = Formulas.GetYonLine(sigVal, new PointD(0, interpolatedLUT[index00].RedValue), new PointD(darkestSetPoint, interpolatedLUT[index0].RedValue));
                G = Formulas.GetYonLine(sigVal, new PointD(0, interpolatedLUT[index00].GreenValue), new PointD(darkestSetPoint, interpolatedLUT[index0].GreenValue));
                B = Formulas.GetYonLine(sigVal, new PointD(0, interpolatedLUT[index00].BlueValue), new PointD(darkestSetPoint, interpolatedLUT[index0].BlueValue));

                Adaptive3dSpline.CheckAddPoint(interpolatedLUT, index, R, G, B, lutDescription, true);
            }
        }

        /// <summary>
        /// Scans every node with a component at or below Perc0_Bit. Nodes absent from the
        /// dictionary go into allDelaunayKnowns with zero outputs; present nodes that
        /// IsNearEmptyPoint flags go into neededNeighbors with their stored outputs. Both use
        /// jittered input coordinates and go to NaturalNeighbor3DSpline.DoNN_Interpolation.
        /// </summary>
        private static void FillInMissingBTB(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] finalLUTPoints,
            LUT_Description lutDescription)
        {
            // A fixed seed is assigned before the scan, so anything drawing from
            // NaturalNeighborUtilities.rnd here starts from the same state on each run.
            NaturalNeighborUtilities.rnd = new Random(3127329);

            var wiggleNodes = finalLUTPoints.Where(val => val < lutDescription.Perc0_Bit);
            var allDelaunayKnowns = new List<DelaunayVertex>();
            var neededNeighbors = new List<DelaunayVertex>();

            var degreeOfParallelization = Math.Min(Environment.ProcessorCount, 4);

            foreach (var rVal in finalLUTPoints)
                foreach (var gVal in finalLUTPoints)
                    foreach (var bVal in finalLUTPoints)
                    {
                        if (rVal <= lutDescription.Perc0_Bit || gVal <= lutDescription.Perc0_Bit || bVal <= lutDescription.Perc0_Bit)
                        {
                            var index = Colorspace.EncodeRGB_Index(rVal, gVal, bVal);
                            // Wiggles are computed for each node in the region whichever branch it
                            // takes, with 0.05 passed for every channel.
                            var wiggleR = NaturalNeighborUtilities.GetRandomWiggle(rVal, 0.05);
                            var wiggleG = NaturalNeighborUtilities.GetRandomWiggle(gVal, 0.05);
                            var wiggleB = NaturalNeighborUtilities.GetRandomWiggle(bVal, 0.05);

                            if (!interpolatedLUT.ContainsKey(index))
                            {
                                allDelaunayKnowns.Add(new DelaunayVertex { inputVals = new[] { wiggleR, wiggleG, wiggleB }, outputVals = new double[3] });
                            }
                            else if (rVal <= lutDescription.Perc0_Bit || gVal <= lutDescription.Perc0_Bit || bVal <= lutDescription.Perc0_Bit ||
                                (rVal == gVal && gVal == bVal))
                            {
                                // The else-if condition repeats the enclosing test, so every node
                                // already in the dictionary in this region reaches this check, and
                                // only those it flags become neighbours.
                                if (NaturalNeighborUtilities.IsNearEmptyPoint(interpolatedLUT, finalLUTPoints, rVal, gVal, bVal, 2))
                                    neededNeighbors.Add(
                                        new DelaunayVertex
                                        {
                                            inputVals = new[] { wiggleR, wiggleG, wiggleB },
                                            outputVals = new[]
                                                {  interpolatedLUT[index].RedValue,  interpolatedLUT[index].GreenValue,  interpolatedLUT[index].BlueValue }
                                        });
                            }
                        }
                    }

            // Called once after the scan; allDelaunayKnowns is passed by ref, so the callee may
            // replace the list.
            NaturalNeighbor3DSpline.DoNN_Interpolation(interpolatedLUT, finalLUTPoints, lutDescription, neededNeighbors.ToArray(), ref allDelaunayKnowns);
        }
    }
}
