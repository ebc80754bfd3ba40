using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Cal.CalIO
{
    /// <summary>
    /// Factory for creating 3D splines
    /// </summary>
    public static class CubeSplineFactory
    {
        /// <summary>
        /// This type is used both when no type is given and when CubeSplineType.Default is
        /// requested.
        /// </summary>
        private static CubeSplineType DefaultType = CubeSplineType.NaturalNeighbor;
        /// <summary>
        /// Creates an empty cube spline
        /// </summary>
        /// <returns></returns>
        public static Adaptive3dSpline GetSpline()
        {
            return new Adaptive3dSpline();
        }

        /// <summary>
        /// Gets the recommended type of spline based on the shape of the data coming in.
        /// </summary>
        /// <param name="assignedLutVals"></param>
        /// <param name="luminancePoints"></param>
        /// <param name="saturationPoints"></param>
        /// <param name="is8Bit"></param>
        /// <param name="isVideo"></param>
        /// <param name="method"></param>
        /// <param name="ioMessage"></param>
        /// <returns></returns>
        public static Adaptive3dSpline GetSpline(IEnumerable<I3D_LUT_Point> assignedLutVals, ushort[] luminancePoints, ushort[] saturationPoints, bool is8Bit, bool isVideo, GrayscalePriorityInterpolationMethod method, string ioMessage)
        {
            return GetSpline(DefaultType, assignedLutVals, luminancePoints, saturationPoints, is8Bit, isVideo, method, ioMessage);
        }

        /// <summary>
        /// Returns a Spline Depending on the incoming type
        /// </summary>
        /// <param name="splineType">Type of spline to create</param>
        /// <param name="assignedLutVals"></param>
        /// <param name="luminancePoints"></param>
        /// <param name="saturationPoints"></param>
        /// <param name="is8Bit"></param>
        /// <param name="isVideo"></param>
        /// <param name="method"></param>
        /// <param name="ioMessage"></param>
        /// <returns></returns>
        public static Adaptive3dSpline GetSpline(CubeSplineType splineType, IEnumerable<I3D_LUT_Point> assignedLutVals, ushort[] luminancePoints, ushort[] saturationPoints, bool is8Bit, bool isVideo, GrayscalePriorityInterpolationMethod method, string ioMessage)
        {
            if (splineType == CubeSplineType.Auto)
                splineType = DefaultType;

            // Large data sets that leave gaps in the calibrated grid fall back to the Basic spline
            // instead of NaturalNeighbor. The completeness check only runs when the count is over
            // 100000, so smaller sets skip its cost.
            if (assignedLutVals.Count() > 100000 && splineType == CubeSplineType.NaturalNeighbor && !IsCalibratedRangeComplete(assignedLutVals, luminancePoints, is8Bit, isVideo))
                splineType = CubeSplineType.Basic;

            // Below 50 points, NaturalNeighbor is replaced by the fixed-grid spline. Each Count()
            // call enumerates assignedLutVals again.
            if (assignedLutVals.Count() < 50 && splineType == CubeSplineType.NaturalNeighbor)
                splineType = CubeSplineType.FixedGrid;

            switch (splineType)
            {
                case CubeSplineType.Basic:
                    AppLogger.LogMessage(LoggingCategory.CalPerfTime, "Selecting Unstructured 3D Spline");
                    // Only the minimum and maximum of luminancePoints are passed here, so
                    // luminancePoints must not be empty or Min() will throw.
                    return new Adaptive3dSpline(assignedLutVals, luminancePoints.Min(), luminancePoints.Max(), is8Bit, isVideo, method, ioMessage);

                case CubeSplineType.FixedGrid:
                    AppLogger.LogMessage(LoggingCategory.CalPerfTime, "Selecting Fixed Grid 3D Spline");
                    return new FixedDimension_Adaptive3DSpline(assignedLutVals, luminancePoints, saturationPoints, is8Bit, isVideo, method, ioMessage);

                case CubeSplineType.NaturalNeighbor:
                    AppLogger.LogMessage(LoggingCategory.CalPerfTime, "Selecting Volumetric 3D Spline");
                    return new NaturalNeighbor3DSpline(assignedLutVals, luminancePoints, is8Bit, isVideo, method, ioMessage);

                default:
                    throw new ArgumentOutOfRangeException("splineType", splineType + " is not a known value");
            }
        }

        /// <summary>
        /// Determines if there are no gaps in the calibrated 3DLUT range.
        /// </summary>
        /// <param name="assignedLutVals"></param>
        /// <param name="luminancePoints"></param>
        /// <param name="is8Bit"></param>
        /// <param name="isVideo"></param>
        /// <returns></returns>
        public static bool IsCalibratedRangeComplete(IEnumerable<I3D_LUT_Point> assignedLutVals, ushort[] luminancePoints, bool is8Bit, bool isVideo)
        {
            // The black code is 16 for 8-bit video and 64 for 10-bit video, and 0 for full range.
            // Grid points below this are not checked.
            var blackBit = 0;
            if (isVideo) blackBit = is8Bit ? 16 : 64;
            ushort PeakSet = 0;

            Dictionary<ulong, I3D_LUT_Point> pntDic = new Dictionary<ulong, I3D_LUT_Point>();
            foreach (var item in assignedLutVals)
            {
                Colorspace.DecodeIndexRGB(item.LutspaceIndex, out ushort r, out ushort g, out ushort b);
                // PeakSet is the highest channel code found in any measured point. Grid points
                // above it count as outside the calibrated range.
                PeakSet = Math.Max(PeakSet, Math.Max(r, Math.Max(g, b)));
                // Dictionary.Add throws if two points share the same LutspaceIndex.
                pntDic.Add(item.LutspaceIndex, item);
            }

            // Every combination of the tested grid levels must be measured. For example, 17 levels
            // require 17 cubed, or 4913, points. If no level qualifies, the result is true.
            List<ushort> testedPoints = luminancePoints.Where(val => val >= blackBit && val <= PeakSet).ToList();
            foreach (var redIndex in testedPoints)
            {
                foreach (var greenIndex in testedPoints)
                {
                    foreach (var blueIndex in testedPoints)
                    {
                        ulong encoded = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
                        if (!pntDic.ContainsKey(encoded)) return false;
                    }
                }
            }
            return true;
        }
    }
}
