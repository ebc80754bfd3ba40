/*
 * Fills the output values of colour LUT nodes by natural-neighbour interpolation from nodes whose
 * values are already known. The known nodes become fixed Delaunay vertices. Each target's lookup
 * coordinates are jittered, clamped back toward the known bounds and passed as a query vertex to a
 * NaturalNeighborWrapper, whose outputs are written back to the targets by list position. Progress
 * from the wrapper flows through UpdateStatus, which keeps a running total and publishes a
 * formatted message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;


namespace Valmenex.LorneBex
{
    class NaturalNeighborColorSpaceSpline
    {
        public static void Interpolate(Dictionary<ulong, INN_Node> assignedLutVals, IList<INN_Node> finalValues, ColorspaceLUT_LookUpSpace lookupSpace,  ColorspaceLUT_LookUpSpace valueSpace, ColorspaceLUT_IndexDirection lookupDirection, string ioMessage)
        {
                // Reseeding makes the jitter in GetFixedPoints and in the loop below repeatable
                // for identical inputs, because both draw their random numbers sequentially.
                NaturalNeighborUtilities.rnd = new Random(3127329);

                //calcualte lut values
                double inputMinX = 0;
                // GetFixedPoints overwrites all six of these through its ref parameters.
                double inputMinY = 0;
                double inputMinZ = 0;
                double inputMaxX = 0;
                double inputMaxY = 0;
                double inputMaxZ = 0;

                // With no targets these keep their extremes, which fail every test of the range
                // check below.
                double minOutX = double.MaxValue;
                double minOutY = double.MaxValue;
                double minOutZ = double.MaxValue;
                double maxOutX = double.MinValue;
                double maxOutY = double.MinValue;
                double maxOutZ = double.MinValue;

                //might help run faster, doesn't seem to have any affect on accuracy.
                var orderedLutVals = assignedLutVals.Values.ToList();
                // Sorting also decides which node survives when several share lookup coordinates,
                // since GetFixedPoints keeps only the first of each.
                if (lookupDirection == ColorspaceLUT_IndexDirection.ViaSignal)
                    orderedLutVals = orderedLutVals.OrderBy(point => point.SignalIndex).ToList();
                else
                    orderedLutVals = orderedLutVals.OrderBy(point => point.ValueIndex).ToList();

                DelaunayVertex[] fixedPoints = NaturalNeighborUtilities.GetFixedPoints(orderedLutVals, lookupSpace, valueSpace, lookupDirection, ref inputMinX, ref inputMinY, ref inputMinZ, ref inputMaxX, ref inputMaxY, ref inputMaxZ);

                int maxSize = finalValues.Count;

                List<DelaunayVertex> assignedValues = new List<DelaunayVertex>();
                for (int i = 0; i < maxSize; i++)
                {
                    var finalCoords = finalValues[i].GetLookUpCoords(lookupSpace, lookupDirection);
                    finalCoords = NaturalNeighborUtilities.WiggleLookupVals(finalCoords, lookupSpace);
                    // Clamping snaps coordinates that jitter pushed just past the known bounds
                    // back onto them; for SignalRGB the jitter is at most 0.0001 and the margin
                    // 0.0003, so 1.00008 with a maximum of 1 becomes 1.
                    finalCoords = NaturalNeighborUtilities.ClampNearEdgeVals(finalCoords, lookupSpace, inputMinX, inputMinY, inputMinZ, inputMaxX, inputMaxY, inputMaxZ);

                    minOutX = Math.Min(minOutX, finalCoords.Item1);
                    minOutY = Math.Min(minOutY, finalCoords.Item2);
                    minOutZ = Math.Min(minOutZ, finalCoords.Item3);
                    maxOutX = Math.Max(maxOutX, finalCoords.Item1);
                    maxOutY = Math.Max(maxOutY, finalCoords.Item2);
                    maxOutZ = Math.Max(maxOutZ, finalCoords.Item3);

                    // colorspaceIndex records the target's position, so the result can be mapped
                    // back whatever order pointArray ends in.
                    DelaunayVertex temp = new DelaunayVertex() { inputVals = new double[] { finalCoords.Item1, finalCoords.Item2, finalCoords.Item3 }, outputVals = new double[] { 0, 0, 0 }, colorspaceIndex = (ulong)i };
                    assignedValues.Add(temp);
                }

                
                // Out-of-range targets are only logged; interpolation still runs for them.
                if (maxOutX > inputMaxX || minOutX < inputMinX || maxOutY > inputMaxY || minOutY < inputMinY || maxOutZ > inputMaxZ || minOutZ < inputMinZ)
                {
                    string inputOutput = String.Format("Output interpolation values out of range.\nInput Min {0}, {1}, {2}\nOutput Min {3}, {4}, {5}\nInput Max {6}, {7}, {8}\nOutput Max {9}, {10}, {11}"
                        , inputMinX, inputMinY, inputMinZ, minOutX, minOutY, minOutZ, inputMaxX, inputMaxY, inputMaxZ, maxOutX, maxOutY, maxOutZ);
                    CalAppPlatform.AppLogger.LogMessage(CalAppPlatform.LoggingCategory.Error, inputOutput);
                }


                double wiggleValue = GetMinWiggle(inputMaxX, inputMaxY, inputMaxZ);
                

                DelaunayVertex[] pointArray = assignedValues.ToArray();
                int interpolatedPointCount = 0;
                using (var nnWrapper = new NaturalNeighborWrapper())
                {
                    // The callback adds each batch of finished points to interpolatedPointCount
                    // and reports progress against maxSize.
                    nnWrapper.Interpolate(fixedPoints, ref pointArray, wiggleValue, delegate (int count)
                    {
                        return NaturalNeighborColorSpaceSpline.UpdateStatus(count, ref interpolatedPointCount, maxSize, ioMessage);
                    });
                }

                foreach (DelaunayVertex point in pointArray)
                {
                    finalValues[(int)point.colorspaceIndex].SetValues(point.outputVals[0], point.outputVals[1], point.outputVals[2], valueSpace, lookupDirection);
                }

                //need this for garbage collection to occur; ensures correct memory use.
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                // CompactOnce applies to the next blocking full collection, which this forced call
                // provides.
                GC.Collect(generation: 2, mode: GCCollectionMode.Forced, blocking: true);          
        }

        /// <summary>
        /// Sends prepared vertices to the wrapper with no seeding, jitter, clamping or range check,
        /// then replaces the contents of finalValues with the array as the wrapper left it.
        /// </summary>
        public static void Interpolate(List<DelaunayVertex> assignedLutVals, List<DelaunayVertex> finalValues, double wiggleValue, string ioMessage)
        {
            DelaunayVertex[] fixedArray = assignedLutVals.ToArray();
            DelaunayVertex[] outpuValArray = finalValues.ToArray();
            int interpolatedPointCount = 0;
            using (var nnWrapper = new NaturalNeighborWrapper())
            {
                nnWrapper.Interpolate(fixedArray, ref outpuValArray, wiggleValue, delegate (int count)
                {
                    return UpdateStatus(count, ref interpolatedPointCount, outpuValArray.Count(), ioMessage);
                });
            }

            finalValues.Clear();
            finalValues.AddRange(outpuValArray);
        }
        /// <summary>
        /// Interlocked.Add keeps the total correct when callbacks arrive on several threads. The
        /// message is published only if it holds both {0} and {1}, so "{0} of {1}" with 500 of 2000
        /// done shows "500 of 2000". The method always returns true.
        /// </summary>
        internal static bool UpdateStatus(int updatedPoints, ref int calculatedPoints, int totalPoints, string ioMessage)
        {
            System.Threading.Interlocked.Add(ref calculatedPoints, updatedPoints);
            if (ioMessage != null && ioMessage.Contains("{0}") && ioMessage.Contains("{1}"))
                IOManager.Instance.OnBlockingIO_StatusChanged(String.Format(ioMessage, calculatedPoints, totalPoints), false);
            return true;
        }

        //returns max epsilon * 1000 of x, y, or z
        private static double GetMinWiggle(double maxX, double maxY, double maxZ)
        {
            // A double's epsilon grows with its magnitude, so larger bounds give a larger
            // tolerance, and the largest of the three axes decides it.
            double x = MathNet.Numerics.Precision.PositiveEpsilonOf(maxX);
            double y = MathNet.Numerics.Precision.PositiveEpsilonOf(maxY);
            double z = MathNet.Numerics.Precision.PositiveEpsilonOf(maxZ);

            return Math.Max(x, Math.Max(y, z)) * 1000.0;
        }
    }
}
