using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// A 3D LUT over RGB codes built from measured (assigned) points. Lookups hit a stored point
    /// exactly or are interpolated from the stored points around them; the derived splines fill
    /// a regular grid first and interpolate trilinearly inside it. Values are percentages of the
    /// full code range. A spline without points is unity: every code maps to itself.
    /// </summary>
    public class Adaptive3dSpline
    {
        private const int NearestPoints = 8;

        protected LUT_Description Description;
        protected Dictionary<ulong, Interpolation_LUT_Point> InterpolatedLUT = new Dictionary<ulong, Interpolation_LUT_Point>();

        public Adaptive3dSpline()
        {
            Description = new LUT_Description(0, 1023, 1023, 1023, false, false, null);
        }

        public Adaptive3dSpline(IEnumerable<I3D_LUT_Point> assignedLutVals, ushort minActivePointIndex, ushort maxActivePointIndex, bool is8Bit, bool isVideo, GrayscalePriorityInterpolationMethod method, string ioMessage)
        {
            ushort maxIndex = (ushort)Utility.GetMaxBit(is8Bit);
            var points = assignedLutVals.ToList();
            // The highest code any measured point reaches; above it the LUT is extrapolated.
            ushort maxCalibrated = points.Count == 0 ? maxActivePointIndex
                : points.Max(p => Math.Max(p.RedIndex, Math.Max(p.GreenIndex, p.BlueIndex)));
            Description = new LUT_Description(minActivePointIndex, maxIndex, maxActivePointIndex, Math.Min(maxCalibrated, maxActivePointIndex), isVideo, is8Bit, ioMessage);
            Description.GSInterpolationMethod = method;
            foreach (var point in points)
                CheckAddPoint(InterpolatedLUT, point.RedIndex, point.GreenIndex, point.BlueIndex, point.RedValue, point.GreenValue, point.BlueValue, Description, true);
        }

        /// <summary>
        /// True while the spline holds no points and so changes nothing.
        /// </summary>
        public bool InUnity { get { return InterpolatedLUT.Count == 0; } }

        public RGB_Lut_Triplet GetInterpolateTriplet(ushort redIndex, ushort greenIndex, ushort blueIndex)
        {
            if (InUnity)
                return new RGB_Lut_Triplet(Description.GetValFromBit(redIndex), Description.GetValFromBit(greenIndex), Description.GetValFromBit(blueIndex));
            Interpolation_LUT_Point point;
            if (InterpolatedLUT.TryGetValue(Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex), out point))
                return point.Values;
            return DoGetInterpolateTriplet(redIndex, greenIndex, blueIndex);
        }

        protected virtual RGB_Lut_Triplet DoGetInterpolateTriplet(ushort redIndex, ushort greenIndex, ushort blueIndex)
        {
            return GetInterpolateTriplet(InterpolatedLUT, redIndex, greenIndex, blueIndex, Description);
        }

        /// <summary>
        /// The stored value at the code, or else the inverse distance weighted mean of the
        /// nearest stored points.
        /// </summary>
        protected static RGB_Lut_Triplet GetInterpolateTriplet(Dictionary<ulong, Interpolation_LUT_Point> fixedPoints, ushort redIndex, ushort greenIndex, ushort blueIndex, LUT_Description description)
        {
            Interpolation_LUT_Point exact;
            if (fixedPoints.TryGetValue(Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex), out exact))
                return exact.Values;
            List<Interpolation_LUT_Point> nearest;
            lock (fixedPoints)
                nearest = fixedPoints.Values
                    .OrderBy(p => CubeUtility.CalculateRGB_Distance(redIndex, greenIndex, blueIndex, p))
                    .Take(NearestPoints).ToList();
            if (nearest.Count == 0)
                return new RGB_Lut_Triplet(description.GetValFromBit(redIndex), description.GetValFromBit(greenIndex), description.GetValFromBit(blueIndex));
            double red = 0, green = 0, blue = 0, total = 0;
            foreach (var p in nearest)
            {
                double weight = 1.0 / CubeUtility.CalculateRGB_Distance(redIndex, greenIndex, blueIndex, p);
                red += p.RedValue * weight;
                green += p.GreenValue * weight;
                blue += p.BlueValue * weight;
                total += weight;
            }
            return new RGB_Lut_Triplet(red / total, green / total, blue / total);
        }

        /// <summary>
        /// Trilinear interpolation inside the box the eight corners span. Each corner is weighted
        /// by its own indexes, so the order they are passed in does not matter, and a corner given
        /// twice (the code lies on a face of the box) is counted once per weight. A missing corner
        /// throws when throwOnMissPoint is set and is left out otherwise; null when none is left.
        /// </summary>
        public static RGB_Lut_Triplet InterpolateValue(Tuple<double, Interpolation_LUT_Point> c1, Tuple<double, Interpolation_LUT_Point> c2, Tuple<double, Interpolation_LUT_Point> c3, Tuple<double, Interpolation_LUT_Point> c4,
            Tuple<double, Interpolation_LUT_Point> c5, Tuple<double, Interpolation_LUT_Point> c6, Tuple<double, Interpolation_LUT_Point> c7, Tuple<double, Interpolation_LUT_Point> c8,
            ushort redIndex, ushort greenIndex, ushort blueIndex, bool throwOnMissPoint)
        {
            var corners = new List<Interpolation_LUT_Point>();
            foreach (var corner in new[] { c1, c2, c3, c4, c5, c6, c7, c8 })
            {
                if (corner == null || corner.Item2 == null)
                {
                    if (throwOnMissPoint)
                        throw new KeyNotFoundException(string.Format("Missing interpolation corner for {0},{1},{2}", redIndex, greenIndex, blueIndex));
                    continue;
                }
                corners.Add(corner.Item2);
            }
            if (corners.Count == 0)
                return null;

            double redT = Fraction(redIndex, corners.Min(p => p.RedIndexDouble), corners.Max(p => p.RedIndexDouble));
            double greenT = Fraction(greenIndex, corners.Min(p => p.GreenIndexDouble), corners.Max(p => p.GreenIndexDouble));
            double blueT = Fraction(blueIndex, corners.Min(p => p.BlueIndexDouble), corners.Max(p => p.BlueIndexDouble));
            double redLow = corners.Min(p => p.RedIndexDouble), greenLow = corners.Min(p => p.GreenIndexDouble), blueLow = corners.Min(p => p.BlueIndexDouble);

            double red = 0, green = 0, blue = 0, total = 0;
            foreach (var p in corners)
            {
                double weight = (p.RedIndexDouble == redLow ? 1 - redT : redT)
                    * (p.GreenIndexDouble == greenLow ? 1 - greenT : greenT)
                    * (p.BlueIndexDouble == blueLow ? 1 - blueT : blueT);
                red += p.RedValue * weight;
                green += p.GreenValue * weight;
                blue += p.BlueValue * weight;
                total += weight;
            }
            if (total <= 0)
                return null;
            return new RGB_Lut_Triplet(red / total, green / total, blue / total);
        }

        private static double Fraction(double index, double low, double high)
        {
            return high > low ? (index - low) / (high - low) : 0;
        }

        /// <summary>
        /// Adds the point unless the code already holds one; with overwrite set it replaces it.
        /// </summary>
        public static void CheckAddPoint(Dictionary<ulong, Interpolation_LUT_Point> lut, ushort redIndex, ushort greenIndex, ushort blueIndex, double red, double green, double blue, LUT_Description description, bool overwrite = false)
        {
            CheckAddPoint(lut, Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex), red, green, blue, description, overwrite);
        }

        public static void CheckAddPoint(Dictionary<ulong, Interpolation_LUT_Point> lut, ulong lutspaceIndex, double red, double green, double blue, LUT_Description description, bool overwrite = false)
        {
            lock (lut)
            {
                if (overwrite || !lut.ContainsKey(lutspaceIndex))
                    lut[lutspaceIndex] = new Interpolation_LUT_Point(lutspaceIndex, new RGB_Lut_Triplet(red, green, blue));
            }
        }

        /// <summary>
        /// Adds the unity value (each channel its own code) unless the code already holds one.
        /// </summary>
        protected static void CheckAddDefaultPoint(Dictionary<ulong, Interpolation_LUT_Point> lut, ushort redIndex, ushort greenIndex, ushort blueIndex, LUT_Description description)
        {
            CheckAddPoint(lut, redIndex, greenIndex, blueIndex, description.GetValFromBit(redIndex), description.GetValFromBit(greenIndex), description.GetValFromBit(blueIndex), description);
        }

        /// <summary>
        /// Reports build progress through the description's IO message ("{0} of {1}").
        /// </summary>
        protected static void UpdateStatus(int count, int total, LUT_Description description)
        {
            string message = description.IO_Message;
            if (message != null && message.Contains("{0}") && message.Contains("{1}"))
                IOManager.Instance.OnBlockingIO_StatusChanged(string.Format(message, count, total), false);
        }

        /// <summary>
        /// Empties the spline, which makes it unity again.
        /// </summary>
        public void Clear()
        {
            lock (InterpolatedLUT)
                InterpolatedLUT.Clear();
        }
    }
}
