using CalAppPlatform;
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Utility class for stepping a 3D spline from input indexing colorspace to output colorspace
    /// </summary>
    class CubeUtility
    {
        /// <summary>
        /// Gets the interpolation point below and the one above for a given colorspace index
        /// </summary>
        /// <param name="searchIndex"></param>
        /// <param name="builtPoints"></param>
        /// <param name="justBelowIndex"></param>
        /// <param name="justAboveIndex"></param>
        public static void GetHighLowIndex(ushort searchIndex, ushort[] builtPoints, out ushort justBelowIndex, out ushort justAboveIndex)
        {
            justBelowIndex = 0;
            justAboveIndex = 0;
            // builtPoints must be sorted in ascending order for BinarySearch to work. An exact
            // match returns that point as both the lower and upper bound.
            var result = Array.BinarySearch(builtPoints, searchIndex);
            if (result >= 0)
            {
                justBelowIndex = builtPoints[result];
                justAboveIndex = builtPoints[result];
            }
            else
            {
                // The complement gives the first element greater than the search value. If the
                // value is below the first point or above the last, the index goes out of range
                // and an exception is thrown.
                result = ~result;
                justBelowIndex = builtPoints[result - 1];
                justAboveIndex = builtPoints[result];
            }
        }

        /// <summary>
        /// Gets a color based on the GamutColor sent in
        /// </summary>
        /// <param name="point"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static double GetVal(Interpolation_LUT_Point point, GamutColor color)
        {
            switch (color)
            {
                case GamutColor.Red:
                    return point.RedValue;

                case GamutColor.Green:
                    return point.GreenValue;

                case GamutColor.Blue:
                    return point.BlueValue;

                default:
                    throw new ArgumentOutOfRangeException(nameof(color), "Must be R,G, or B");
            }
        }

        /// <summary>
        /// Trilinear interpolation of a node within a LUT
        /// </summary>
        /// <param name="w">White corner (high red, high green, high blue)</param>
        /// <param name="k">Black corner (low red, low green, low blue)</param>
        /// <param name="r">Red corner (high red, low green, low blue)</param>
        /// <param name="g">Green corner (low red, high green, low blue)</param>
        /// <param name="b">Blue corner (low red, low green, high blue)</param>
        /// <param name="c">Cyan corner (low red, high green, high blue)</param>
        /// <param name="m">Magenta corner (high red, low green, high blue)</param>
        /// <param name="y">Yellow corner (high red, high green, low blue)</param>
        /// <param name="redIndex"></param>
        /// <param name="greenIndex"></param>
        /// <param name="blueIndex"></param>
        /// <returns></returns>
        public static RGB_Lut_Triplet TrilinearInterpolate(Tuple<double, Interpolation_LUT_Point> w,
                                                           Tuple<double, Interpolation_LUT_Point> k,
                                                           Tuple<double, Interpolation_LUT_Point> r,
                                                           Tuple<double, Interpolation_LUT_Point> g,
                                                           Tuple<double, Interpolation_LUT_Point> b,
                                                           Tuple<double, Interpolation_LUT_Point> c,
                                                           Tuple<double, Interpolation_LUT_Point> m,
                                                           Tuple<double, Interpolation_LUT_Point> y,
                                                           double redIndex, double greenIndex, double blueIndex)
        {
            // Interpolate the high and low green faces of the cube based on the index
            Interpolation_LUT_Point HighGreenFace = Interpolate_RB_Plane(g.Item2,
                                                                         c.Item2,
                                                                         y.Item2,
                                                                         w.Item2,
                                                                         redIndex,
                                                                         blueIndex);

            // The low-green face uses the black, blue, red and magenta corners, in the same
            // argument order as the high-green face, so red and blue line up between the two
            // faces.
            Interpolation_LUT_Point LowGreenFace = Interpolate_RB_Plane(k.Item2,
                                                                        b.Item2,
                                                                        r.Item2,
                                                                        m.Item2,
                                                                        redIndex,
                                                                        blueIndex);

            // Interpolate between the faces based on the green index.
            return InterpolatePoints(LowGreenFace,
                                     HighGreenFace,
                                     greenIndex,
                                     LuminanceTypes.Green).Values;
        }

        /// <summary>
        /// Bilinear interpolation of two nodes between two planes in LUT
        /// </summary>
        /// <param name="rl_bl"></param>
        /// <param name="rl_bh"></param>
        /// <param name="rh_bl"></param>
        /// <param name="rh_bh"></param>
        /// <param name="redIndex"></param>
        /// <param name="blueIndex"></param>
        /// <returns></returns>
        public static Interpolation_LUT_Point Interpolate_RB_Plane(I3D_LUT_Point rl_bl, I3D_LUT_Point rl_bh, I3D_LUT_Point rh_bl, I3D_LUT_Point rh_bh, double redIndex, double blueIndex)
        {
            // Calibrate top edge and bottom edge along the X axis relative to R index
            Interpolation_LUT_Point bl = InterpolatePoints(rl_bl, rh_bl, redIndex, LuminanceTypes.Red);
            // The blue interpolation needs the two red-interpolated edges to differ in blue index.
            // If the low-blue and high-blue points share a blue index, the percentage is 0/0,
            // which is then forced to 0.
            Interpolation_LUT_Point bh = InterpolatePoints(rl_bh, rh_bh, redIndex, LuminanceTypes.Red);
            // Calibrate the azis between the points based on the Z index.
            return InterpolatePoints(bl, bh, blueIndex, LuminanceTypes.Blue);
        }

        public static Interpolation_LUT_Point Interpolate_RG_Plane(I3D_LUT_Point rl_gl, I3D_LUT_Point rl_gh, I3D_LUT_Point rh_gl, I3D_LUT_Point rh_gh, double redIndex, double greenIndex)
        {
            // Calibrate top edge and bottom edge along the X axis relative to R index
            Interpolation_LUT_Point bl = InterpolatePoints(rl_gl, rh_gl, redIndex, LuminanceTypes.Red);
            Interpolation_LUT_Point bh = InterpolatePoints(rl_gh, rh_gh, redIndex, LuminanceTypes.Red);
            // Calibrate the azis between the points based on the green index.
            return InterpolatePoints(bl, bh, greenIndex, LuminanceTypes.Green);
        }

        public static Interpolation_LUT_Point Interpolate_GB_Plane(I3D_LUT_Point gl_bl, I3D_LUT_Point gl_bh, I3D_LUT_Point gh_bl, I3D_LUT_Point gh_bh, double greenIndex, double blueIndex)
        {
            // Calibrate top edge and bottom edge along the Z axis relative to B index
            Interpolation_LUT_Point bl = InterpolatePoints(gl_bl, gl_bh, blueIndex, LuminanceTypes.Blue);
            Interpolation_LUT_Point bh = InterpolatePoints(gh_bl, gh_bh, blueIndex, LuminanceTypes.Blue);
            // Calibrate the azis between the points based on the green index.
            return InterpolatePoints(bl, bh, greenIndex, LuminanceTypes.Green);
        }

        /// <summary>
        /// Linear interpolation between two points
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="interpolationPoint"></param>
        /// <param name="interpolationAxis"></param>
        /// <returns></returns>
        public static Interpolation_LUT_Point InterpolatePoints(I3D_LUT_Point startPoint,
                                                                I3D_LUT_Point endPoint,
                                                                double interpolationPoint,
                                                                LuminanceTypes interpolationAxis)
        {
            // The two points are compared by reference, so identical corners, as produced by an
            // exact grid hit, skip the division entirely.
            if (startPoint == endPoint)
                return new Interpolation_LUT_Point(startPoint.RedIndex, startPoint.GreenIndex, startPoint.BlueIndex, new RGB_Lut_Triplet(startPoint.RedValue, startPoint.GreenValue, startPoint.BlueValue));

            double percentageAlongAxis;

            switch (interpolationAxis)
            {
                case LuminanceTypes.Red:
                    // The percentage is not clamped. A point outside the start-to-end span
                    // extrapolates, and equal start and end indices give NaN or infinity.
                    percentageAlongAxis = (interpolationPoint - startPoint.RedIndexDouble) / (endPoint.RedIndexDouble - startPoint.RedIndexDouble);
                    break;
                case LuminanceTypes.Green:
                    percentageAlongAxis = (interpolationPoint - startPoint.GreenIndexDouble) / (endPoint.GreenIndexDouble - startPoint.GreenIndexDouble);
                    break;
                case LuminanceTypes.Blue:
                    percentageAlongAxis = (interpolationPoint - startPoint.BlueIndexDouble) / (endPoint.BlueIndexDouble - startPoint.BlueIndexDouble);
                    break;
                default:
                    throw new Exception("Interpolation Axis must be Red, Blue or Green");
            }

            // A division by zero caused by equal axis indices becomes 0, which returns the start
            // point's values.
            percentageAlongAxis = CheckAssignPercentage(percentageAlongAxis);

            // Use the percentage given to generate value index outputs
            var redIndex = ((endPoint.RedIndexDouble - startPoint.RedIndexDouble) * percentageAlongAxis) + startPoint.RedIndexDouble;

            var greenIndex = ((endPoint.GreenIndexDouble - startPoint.GreenIndexDouble) * percentageAlongAxis) + startPoint.GreenIndexDouble;

            var blueIndex = ((endPoint.BlueIndexDouble - startPoint.BlueIndexDouble) * percentageAlongAxis) + startPoint.BlueIndexDouble;

            // Use the percentage given to generate value index values
            var redValue = (startPoint.RedValue * (1 - percentageAlongAxis)) + (endPoint.RedValue * percentageAlongAxis);

            var greenValue = (startPoint.GreenValue * (1 - percentageAlongAxis)) + (endPoint.GreenValue * percentageAlongAxis);

            var blueValue = (startPoint.BlueValue * (1 - percentageAlongAxis)) + (endPoint.BlueValue * percentageAlongAxis);

            return new Interpolation_LUT_Point(redIndex,
                                               greenIndex,
                                               blueIndex,
                                               new RGB_Lut_Triplet(redValue, greenValue, blueValue));
        }

        /// <summary>
        /// Replaces NaN and Infinity with 0 (both crash the spline processor)
        /// </summary>
        /// <param name="percentageFromStart"></param>
        /// <returns></returns>
        private static double CheckAssignPercentage(double percentageFromStart)
        {
            // Both NaN and infinity are turned into 0, meaning the start point.
            if (double.IsNaN(percentageFromStart) || double.IsInfinity(percentageFromStart)) // This should not be able to happen
            {
                percentageFromStart = 0;
            }
            return percentageFromStart;
        }

        /// <summary>
        /// Gets a point from the point dictionary based on its position within the LUT.
        /// </summary>
        /// <param name="redIndex"></param>
        /// <param name="greenIndex"></param>
        /// <param name="blueIndex"></param>
        /// <param name="redControlIndex"></param>
        /// <param name="greenControlIndex"></param>
        /// <param name="blueControlIndex"></param>
        /// <param name="allPoints"></param>
        /// <returns></returns>
        public static Tuple<double, Interpolation_LUT_Point> GetPoint(double redIndex,
                                                                      double greenIndex,
                                                                      double blueIndex,
                                                                      ushort redControlIndex,
                                                                      ushort greenControlIndex,
                                                                      ushort blueControlIndex,
                                                                      Dictionary<ulong, Interpolation_LUT_Point> allPoints)
        {
            // The control point must exist in allPoints, otherwise the indexer throws
            // KeyNotFoundException.
            ulong contolKey = Colorspace.EncodeRGB_Index(redControlIndex, greenControlIndex, blueControlIndex);
            Interpolation_LUT_Point controlPoint = allPoints[contolKey];
            // The distance is squared and is computed against the integer RedIndex, GreenIndex and
            // BlueIndex properties of the control point.
            float distance = CalculateRGB_Distance(redIndex, greenIndex, blueIndex, controlPoint);
            return new Tuple<double, Interpolation_LUT_Point>(distance, controlPoint);
        }

        /// <summary>
        /// Calculates the squared Euclidian distance to the point given
        /// </summary>
        /// <param name="redIndex"></param>
        /// <param name="greenIndex"></param>
        /// <param name="blueIndex"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static float CalculateRGB_Distance(double redIndex, double greenIndex, double blueIndex, Interpolation_LUT_Point point)
        {

            double dR = point.RedIndex - redIndex;
            double dG = point.GreenIndex - greenIndex;
            double dB = point.BlueIndex - blueIndex;

           // This is the squared distance, so it can be used to order points but not as a real
           // distance. For example, differences of 1, 2 and 2 give 9, not 3.
           return (float)(dR * dR + dG * dG + dB * dB);
                
        }



    }
}
