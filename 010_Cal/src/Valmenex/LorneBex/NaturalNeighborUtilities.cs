/*
 * Prepares vertex data for natural-neighbour interpolation of colour LUTs. Builder methods turn
 * LUT points or nodes into fixed vertices; one of them also records lookup bounds, drops duplicate
 * lookup coordinates and jitters interior points. The jitter helpers all draw from one shared
 * Random under a lock. ClampNearEdgeVals uses the same per-space channel sizes as WiggleLookupVals
 * with a threefold margin, so a coordinate on a bound that jitter pushes outside can be snapped
 * back. Also holds a text dump of vertices for debugging and a check for unfilled LUT entries near
 * a grid position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorneBex.ConvexHull;

namespace Valmenex.LorneBex
{
    static class NaturalNeighborUtilities
    {
        public static double WigglePercent = 0.005;//0.001 = 0.1%
        /// <summary>
        /// Every random helper below locks on this because Random is not thread-safe, and
        /// GetFixedPoints for Interpolation_LUT_Point draws from it inside Parallel.For. The spline
        /// code replaces it with a fixed-seed instance.
        /// </summary>
        internal static Random rnd = new Random();


        #region Vertex Debugging

        /// <summary>
        /// Writes the vertex count, then one line per vertex: three inputs, three spaces, three
        /// outputs. The file goes to the logging directory when it exists, otherwise to the temp
        /// folder, overwriting any file of that name. Failures are logged rather than thrown.
        /// </summary>
        public static void WriteVertexToFile(IList<DelaunayVertex> points, string name)
        {
            try
            {
                string FilePath = Path.GetTempPath();
                    if (Directory.Exists(Bootstrapper.GetSpecialPath(CalMAN_Directories.LoggingDirectory)))
                        FilePath = Bootstrapper.GetSpecialPath(CalMAN_Directories.LoggingDirectory);
                using (StreamWriter sw = new StreamWriter(Path.Combine(FilePath, name)))
                {
                    sw.WriteLine(points.Count);
                    foreach (DelaunayVertex point in points)
                    {
                        sw.WriteLine(String.Format("{0} {1} {2}   {3} {4} {5}", point.inputVals[0], point.inputVals[1], point.inputVals[2], point.outputVals[0], point.outputVals[1], point.outputVals[2]));
                    }
                }
            }
            catch (Exception e)
            {
                CalAppPlatform.AppLogger.WriteExceptionMessage(e);
            }
        }

        #endregion

        /// <summary>
        /// Copies indices to inputs and values to outputs with no jitter or bounds; each parallel
        /// iteration writes only its own slot, so no lock is needed.
        /// </summary>
        public static DelaunayVertex[] GetFixedPoints(IList<I3D_LUT_Point> points)
        {
            int step = points.Count;
            DelaunayVertex[] returnPoints = new DelaunayVertex[step];

            Parallel.For(0, step, i =>
            {
                returnPoints[i] = new DelaunayVertex() { inputVals = new double[] { points[i].RedIndex, points[i].GreenIndex, points[i].BlueIndex },
                    outputVals = new double[] { points[i].RedValue, points[i].GreenValue, points[i].BlueValue } };
            });
            return returnPoints;
        }

        /// <summary>
        /// Runs the same bounds scan as the DelaunayVertex overload for INN_Node, but without
        /// deduplication or jitter, and every vertex gets ColorspaceIndex UInt64.MaxValue. With no
        /// points the bounds keep their starting extremes.
        /// </summary>
        public static DefaultVertex[] GetVertexFixedPoints(IList<INN_Node> points, ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_LookUpSpace valueSpace, ColorspaceLUT_IndexDirection lookupDirection,ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ)
        {
            minX = double.MaxValue;
            minY = double.MaxValue;
            minZ = double.MaxValue;
            maxX = double.MinValue;
            maxY = double.MinValue;
            maxZ = double.MinValue;

            DefaultVertex[] returnPoints = new DefaultVertex[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                var lookup = points[i].GetLookUpCoords(lookupSpace, lookupDirection);
                var val = points[i].GetValues(valueSpace, lookupDirection);

                minX = Math.Min(minX, lookup.Item1);
                minY = Math.Min(minY, lookup.Item2);
                minZ = Math.Min(minZ, lookup.Item3);
                maxX = Math.Max(maxX, lookup.Item1);
                maxY = Math.Max(maxY, lookup.Item2);
                maxZ = Math.Max(maxZ, lookup.Item3);

                returnPoints[i] = new DefaultVertex() { Position = new double[] { lookup.Item1, lookup.Item2, lookup.Item3 },
                    Values = new double[] { val.Item1, val.Item2, val.Item3 }, ColorspaceIndex = UInt64.MaxValue };
            }            

            return returnPoints;
        }

        /// <summary>
        /// Each index gets a uniform offset in [-0.05, 0.05). The draws happen under the lock in
        /// whatever order the parallel iterations run, so which point gets which draw can differ
        /// between runs even after reseeding.
        /// </summary>
        public static DelaunayVertex[] GetFixedPoints(IList<Interpolation_LUT_Point> points)
        {
            int step = points.Count;
            DelaunayVertex[] returnPoints = new DelaunayVertex[step];

            Parallel.For(0, step, i =>
            {
                double wiggleX = NaturalNeighborUtilities.GetRandomWiggle((double)points[i].RedIndex, 0.05);
                double wiggleY = NaturalNeighborUtilities.GetRandomWiggle((double)points[i].GreenIndex, 0.05);
                double wiggleZ = NaturalNeighborUtilities.GetRandomWiggle((double)points[i].BlueIndex, 0.05);
                returnPoints[i] = new DelaunayVertex()
                {
                    inputVals = new double[] { wiggleX, wiggleY, wiggleZ },
                    outputVals = new double[] { points[i].RedValue, points[i].GreenValue, points[i].BlueValue }
                };
            });
            return returnPoints;
        }

        /// <summary>
        /// Returns vertices at each node's lookup coordinates carrying its values, and sets the six
        /// bounds from the unjittered coordinates.
        /// </summary>
        public static DelaunayVertex[] GetFixedPoints(IList<INN_Node> points, ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_LookUpSpace valueSpace, ColorspaceLUT_IndexDirection lookupDirection, ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ)
        {
            minX = double.MaxValue;
            minY = double.MaxValue;
            minZ = double.MaxValue;
            maxX = double.MinValue;
            maxY = double.MinValue;
            maxZ = double.MinValue;
            DelaunayVertex[] returnPoints = new DelaunayVertex[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                var lookup = points[i].GetLookUpCoords(lookupSpace, lookupDirection);
                var val = points[i].GetValues(valueSpace, lookupDirection);
                minX = Math.Min(minX, lookup.Item1);
                minY = Math.Min(minY, lookup.Item2);
                minZ = Math.Min(minZ, lookup.Item3);
                maxX = Math.Max(maxX, lookup.Item1);
                maxY = Math.Max(maxY, lookup.Item2);
                maxZ = Math.Max(maxZ, lookup.Item3);
                returnPoints[i] = new DelaunayVertex()
                {
                    inputVals = new double[] { lookup.Item1, lookup.Item2, lookup.Item3 },
                    outputVals = new double[] { val.Item1, val.Item2, val.Item3 }
                };
            }

            //we need to filter out redundant values.  Specifically, since we wiggle the points, its possible to have more than
            //one wiggled value for the same value point that will muck up the interpolation.

            List<DelaunayVertex> outputVertex = new List<DelaunayVertex>();
            // Checks each vertex against all earlier ones, which is quadratic in the count, using
            // exact equality. Only the first vertex with given coordinates survives, so three
            // nodes at (0.5, 0.5, 0.5) yield one vertex carrying the first node's values.
            for (int i = 0; i < returnPoints.Length; i++)
            {
                bool existsMoreThanOnce = false;
                for (int j = 0; j < i; j++)
                {
                    if (returnPoints[i].inputVals[0] == returnPoints[j].inputVals[0] && returnPoints[i].inputVals[1] == returnPoints[j].inputVals[1] && returnPoints[i].inputVals[2] == returnPoints[j].inputVals[2])
                    {
                        existsMoreThanOnce = true;
                        break;
                    }
                }
                //only add the outvertex if it isn't already there.
                if (!existsMoreThanOnce)
                {
                    var inputTuple = new Tuple<double, double, double>(returnPoints[i].inputVals[0], returnPoints[i].inputVals[1], returnPoints[i].inputVals[2]);

                    // Jitter is applied only when no coordinate equals any bound, since all six
                    // tests must hold. With bounds 0 to 1, (0.2, 0.5, 0.5) is jittered, but (0,
                    // 0.5, 0.5) and (0.2, 1, 0.5) keep their exact coordinates, so the extents
                    // stay as measured.
                    if (minX!= inputTuple.Item1 && minY != inputTuple.Item2 && minZ != inputTuple.Item3 && maxX != inputTuple.Item1 && maxY != inputTuple.Item2 && maxZ != inputTuple.Item3)
                    {
                        inputTuple = WiggleLookupVals(inputTuple, lookupSpace);
                    }

                    // The copy gets a fresh inputVals array, leaving the array held by
                    // returnPoints[i] unchanged.
                    var vert = returnPoints[i].Copy();
                    vert.inputVals = new double[] { inputTuple.Item1, inputTuple.Item2, inputTuple.Item3 };

                    outputVertex.Add(vert);
                }
            }
            // The result can be shorter than points, so its length must not be taken as the node
            // count.
            returnPoints = outputVertex.ToArray();

            return returnPoints;
        }

        /// <summary>
        /// NextDouble is in [0, 1), so the result lies in [-maxWiggle, maxWiggle); with maxWiggle
        /// 0.01, a draw of 0.75 gives 0.75 * 0.02 - 0.01 = 0.005.
        /// </summary>
        public static double GetRandomWiggle(double maxWiggle)
        {
            lock (rnd)
            {
                return rnd.NextDouble() * maxWiggle * 2 - maxWiggle;
            }
        }

        /// <summary>
        /// Adds the same kind of offset as the one-argument overload to value; only the draw itself
        /// is inside the lock.
        /// </summary>
        public static double GetRandomWiggle(double value, double maxWiggle)
        {
            double wig;
            lock (rnd)
            {
                wig = rnd.NextDouble();

            }
            return value + (wig * maxWiggle * 2 - maxWiggle);
        }

        /// <summary>
        /// Scales value by a factor in [1 - percentWiggle, 1 + percentWiggle), so the shift is
        /// relative and zero stays zero; value 200 with 0.0001 and a draw of 0 gives 200 * 0.9999 =
        /// 199.98.
        /// </summary>
        public static double WiggleValueByPercent(double value, double percentWiggle)
        {
            lock (rnd) 
            { 
                return (1 + (rnd.NextDouble() * percentWiggle * 2 -percentWiggle)) * value;
            }
        }

        /// <summary>
        /// Chooses, per lookup space, whether each channel moves by a relative factor through
        /// WiggleValueByPercent or by an absolute offset through GetRandomWiggle, and by how much.
        /// LUV and Lab scale only the first channel, and the xyY group scales only the third. Any
        /// other space throws ArgumentOutOfRangeException carrying the space name.
        /// </summary>
        public static Tuple<double, double, double> WiggleLookupVals(Tuple<double, double, double> inputVals, ColorspaceLUT_LookUpSpace lookupSpace)
        {
            switch (lookupSpace)
            {
                case ColorspaceLUT_LookUpSpace.XYZ:
                case ColorspaceLUT_LookUpSpace.XnYnZn:
                case ColorspaceLUT_LookUpSpace.LinearRGB:
                case ColorspaceLUT_LookUpSpace.PQ_RGB:
                case ColorspaceLUT_LookUpSpace.Gamma_XYZ:
                case ColorspaceLUT_LookUpSpace.PQ_XYZ:
                case ColorspaceLUT_LookUpSpace.JND_XYZ:
                case ColorspaceLUT_LookUpSpace.ICtCp:
                case ColorspaceLUT_LookUpSpace.deICtCp_240:
                    return new Tuple<double, double, double>(WiggleValueByPercent(inputVals.Item1, .0001), WiggleValueByPercent(inputVals.Item2, .0001), WiggleValueByPercent(inputVals.Item3, .0001));
                case ColorspaceLUT_LookUpSpace.deICtCp_720:
                    return new Tuple<double, double, double>(WiggleValueByPercent(inputVals.Item1, .0001), WiggleValueByPercent(inputVals.Item2, .0001), WiggleValueByPercent(inputVals.Item3, .0001));
                case ColorspaceLUT_LookUpSpace.SignalRGB:
                    // The signal spaces use fixed offsets of at most 0.0001, 0.01 and 0.001,
                    // whatever the coordinate's size.
                    return new Tuple<double, double, double>(GetRandomWiggle(inputVals.Item1, .0001), GetRandomWiggle(inputVals.Item2, .0001), GetRandomWiggle(inputVals.Item3, .0001));
                case ColorspaceLUT_LookUpSpace.SignalRGB_Lut12Bit:
                    return new Tuple<double, double, double>(GetRandomWiggle(inputVals.Item1, .01), GetRandomWiggle(inputVals.Item2, .01), GetRandomWiggle(inputVals.Item3, .01));
                case ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc:
                    return new Tuple<double, double, double>(GetRandomWiggle(inputVals.Item1, .001), GetRandomWiggle(inputVals.Item2, .001), GetRandomWiggle(inputVals.Item3, .001));
                case ColorspaceLUT_LookUpSpace.LUV:
                    return new Tuple<double, double, double>(WiggleValueByPercent(inputVals.Item1, .00001), GetRandomWiggle(inputVals.Item2, .00001), GetRandomWiggle(inputVals.Item3, .00001));
                case ColorspaceLUT_LookUpSpace.Lab:
                    return new Tuple<double, double, double>(WiggleValueByPercent(inputVals.Item1, .00001), GetRandomWiggle(inputVals.Item2, .001), GetRandomWiggle(inputVals.Item3, .001));
                case ColorspaceLUT_LookUpSpace.xyY:
                case ColorspaceLUT_LookUpSpace.uvY:
                case ColorspaceLUT_LookUpSpace.xy_GammaY:
                case ColorspaceLUT_LookUpSpace.uv_GammaY:
                case ColorspaceLUT_LookUpSpace.xy_PQY:
                case ColorspaceLUT_LookUpSpace.uv_PQY:
                    // Here the first two channels move by at most 0.000001 in absolute terms,
                    // while the third moves by at most 0.001 percent of its own value.
                    return new Tuple<double, double, double>(GetRandomWiggle(inputVals.Item1, .000001), GetRandomWiggle(inputVals.Item2, .000001), WiggleValueByPercent(inputVals.Item3, .00001));

                default:
                    throw new ArgumentOutOfRangeException(lookupSpace.ToString());
            }
        }

        /// <summary>
        /// Mirrors WiggleLookupVals channel for channel, using ClampByPercent where that method
        /// scales and ClampByMargin where it offsets, with the same size. Only values outside the
        /// bounds and within three times that size are moved; everything else is returned
        /// unchanged.
        /// </summary>
        public static Tuple<double, double, double> ClampNearEdgeVals(Tuple<double, double, double> inputVals, ColorspaceLUT_LookUpSpace lookupSpace, double minX, double minY, double minZ,
            double maxX, double maxY, double maxZ)
        {
            switch (lookupSpace)
            {
                case ColorspaceLUT_LookUpSpace.XYZ:
                case ColorspaceLUT_LookUpSpace.XnYnZn:
                case ColorspaceLUT_LookUpSpace.LinearRGB:
                case ColorspaceLUT_LookUpSpace.PQ_RGB:
                case ColorspaceLUT_LookUpSpace.Gamma_XYZ:
                case ColorspaceLUT_LookUpSpace.PQ_XYZ:
                case ColorspaceLUT_LookUpSpace.JND_XYZ:
                case ColorspaceLUT_LookUpSpace.ICtCp:
                case ColorspaceLUT_LookUpSpace.deICtCp_240:
                    return new Tuple<double, double, double>(ClampByPercent(inputVals.Item1, .0001, minX, maxX), ClampByPercent(inputVals.Item2, .0001, minY, maxY), ClampByPercent(inputVals.Item3, .0001, minZ, maxZ));

                case ColorspaceLUT_LookUpSpace.deICtCp_720:
                    return new Tuple<double, double, double>(ClampByPercent(inputVals.Item1, .0001, minX, maxX), ClampByPercent(inputVals.Item2, .0001, minY, maxY), ClampByPercent(inputVals.Item3, .0001, minZ, maxZ));

                case ColorspaceLUT_LookUpSpace.SignalRGB:
                    return new Tuple<double, double, double>(ClampByMargin(inputVals.Item1, .0001, minX, maxX), ClampByMargin(inputVals.Item2, .0001, minY, maxY), ClampByMargin(inputVals.Item3, .0001, minZ, maxZ));
                case ColorspaceLUT_LookUpSpace.SignalRGB_Lut12Bit:
                    return new Tuple<double, double, double>(ClampByMargin(inputVals.Item1, .01, minX, maxX), ClampByMargin(inputVals.Item2, .01, minY, maxY), ClampByMargin(inputVals.Item3, .01, minZ, maxZ));
                case ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc:
                    return new Tuple<double, double, double>(ClampByMargin(inputVals.Item1, .001, minX, maxX), ClampByMargin(inputVals.Item2, .001, minY, maxY), ClampByMargin(inputVals.Item3, .001, minZ, maxZ));
                case ColorspaceLUT_LookUpSpace.LUV:
                    return new Tuple<double, double, double>(ClampByPercent(inputVals.Item1, .00001, minX, maxX), ClampByMargin(inputVals.Item2, .00001, minY, maxY), ClampByMargin(inputVals.Item3, .00001, minZ, maxZ));
                case ColorspaceLUT_LookUpSpace.Lab:
                    return new Tuple<double, double, double>(ClampByPercent(inputVals.Item1, .00001, minX, maxX), ClampByMargin(inputVals.Item2, .001, minY, maxY), ClampByMargin(inputVals.Item3, .001, minZ, maxZ));

                case ColorspaceLUT_LookUpSpace.xyY:
                case ColorspaceLUT_LookUpSpace.uvY:
                case ColorspaceLUT_LookUpSpace.xy_GammaY:
                case ColorspaceLUT_LookUpSpace.uv_GammaY:
                case ColorspaceLUT_LookUpSpace.xy_PQY:
                case ColorspaceLUT_LookUpSpace.uv_PQY:
                    return new Tuple<double, double, double>(ClampByMargin(inputVals.Item1, .00001, minX, maxX), ClampByMargin(inputVals.Item2, .00001, minY, maxY), ClampByPercent(inputVals.Item3, .00001, minZ, maxZ));

                default:
                    throw new ArgumentOutOfRangeException(lookupSpace.ToString());
            }
        }

        /// <summary>
        /// The margin is three times percent of the value's own magnitude. With max 100, value
        /// 100.02 and percent 0.0001, the margin is 0.030006 and the gap 0.02, so 100 is returned,
        /// while 100.05 comes back as is. A value of zero gets no margin.
        /// </summary>
        private static double ClampByPercent(double value, double percent, double min, double max)
        {
            double margin = Math.Abs(percent * 3 * value);
            if (value < min && Math.Abs(value - min) < margin)
                return min;
            else if (value > max && Math.Abs(max - value) < margin)
                return max;
            else
                return value;
        }

        /// <summary>
        /// The margin is fixed at three times maxMargin regardless of the value: with 0.01 and min
        /// 0, -0.02 becomes 0 but -0.04 is kept.
        /// </summary>
        private static double ClampByMargin(double value, double maxMargin, double min, double max)
        {
            double margin = maxMargin * 3;
            if (value < min && min - value < margin)
                return min;
            else if (value > max && value - max < margin)
                return max;
            else
                return value;
        }

        /// <summary>
        /// Looks at nearby point indicies to see if any of them is not yet in the interpolated LUT.
        /// </summary>
        public static bool IsNearEmptyPoint(Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT, ushort[] finalLUTPoints, ushort redIndex, ushort greenIndex, ushort blueIndex, int rangeToCheck)
        {
            // These are the positions of the three grid values in finalLUTPoints; a value that is
            // not present gives -1, so its window starts at 0 and ends at rangeToCheck - 1.
            int redIndexPointIndex = Array.IndexOf(finalLUTPoints, redIndex);
            int greenIndexPointIndex = Array.IndexOf(finalLUTPoints, greenIndex);
            int blueIndexPointIndex = Array.IndexOf(finalLUTPoints, blueIndex);

            // Each window spans rangeToCheck positions on either side, cut to the array: position
            // 5 with range 2 checks positions 3 to 7, so up to (2 * range + 1) cubed keys are
            // tested.
            ushort startRed = (ushort)Math.Max((int)(redIndexPointIndex - rangeToCheck), 0);
            ushort endRed = (ushort)Math.Min((int)(redIndexPointIndex + rangeToCheck), (int)(finalLUTPoints.Length - 1));
            ushort startGreen = (ushort)Math.Max((int)(greenIndexPointIndex - rangeToCheck), 0);
            ushort endGreen = (ushort)Math.Min((int)(greenIndexPointIndex + rangeToCheck), (int)(finalLUTPoints.Length - 1));
            ushort startBlue = (ushort)Math.Max((int)(blueIndexPointIndex - rangeToCheck), 0);
            ushort endBlue = (ushort)Math.Min((int)(blueIndexPointIndex + rangeToCheck), (int)(finalLUTPoints.Length - 1));

            for (ushort redPointIndex = startRed; redPointIndex<=endRed; redPointIndex++)
            {
                for (ushort greenPointIndex = startGreen; greenPointIndex <= endGreen; greenPointIndex++)
                {
                    for (ushort bluePointIndex = startBlue; bluePointIndex <= endBlue; bluePointIndex++)
                    {
                        // The key is built from grid values, not positions, so interpolatedLUT
                        // must be keyed by EncodeRGB_Index the same way; the first missing key
                        // ends the search with true.
                        var USRGB_Index = Colorspace.EncodeRGB_Index(finalLUTPoints[redPointIndex], finalLUTPoints[greenPointIndex], finalLUTPoints[bluePointIndex]);
                        if (!interpolatedLUT.ContainsKey(USRGB_Index))
                        {
                            return true;
                        }
                    }
                }
            }

            // Reached only when every key in the window is present.
            return false;
        }
    }
}
