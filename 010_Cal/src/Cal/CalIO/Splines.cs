using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace Cal.CalIO
{
    /// <summary>
    /// Chooses and fits the interpolation a set of points allows: Akima from five points,
    /// natural cubic from three, linear from two, a constant from one.
    /// </summary>
    public static class Splines
    {
        /// <summary>
        /// Points are sorted by x and repeated x values dropped (the first one kept). With
        /// monotonic set, a shape-preserving (PCHIP) spline is used from three points instead.
        /// </summary>
        public static IInterpolation GetMostAdvancedSpline(IList<double> xValues, IList<double> yValues, bool monotonic)
        {
            var points = xValues.Zip(yValues, (x, y) => new { x, y })
                                .GroupBy(p => p.x).Select(g => g.First())
                                .OrderBy(p => p.x).ToList();
            double[] xs = points.Select(p => p.x).ToArray();
            double[] ys = points.Select(p => p.y).ToArray();
            if (xs.Length == 0)
                throw new ArgumentException("No points to interpolate");
            if (xs.Length == 1)
                return LinearSpline.InterpolateSorted(new[] { xs[0], xs[0] + 1 }, new[] { ys[0], ys[0] });
            if (xs.Length == 2)
                return LinearSpline.InterpolateSorted(xs, ys);
            if (monotonic)
                return CubicSpline.InterpolatePchipSorted(xs, ys);
            if (xs.Length < 5)
                return CubicSpline.InterpolateNaturalSorted(xs, ys);
            return CubicSpline.InterpolateAkimaSorted(xs, ys);
        }

        /// <summary>
        /// Fits one interpolation per channel over the same indexes. A channel that rises along
        /// the ramp gets the anchor point (anchorIndex, anchorValue) added below its first index,
        /// so it ends at the anchor (the black level) rather than being extrapolated.
        /// </summary>
        public static void SetupRampWithAnchors(List<double> indexes, List<double> red, List<double> green, List<double> blue,
            bool redIsRamp, bool greenIsRamp, bool blueIsRamp, double anchorIndex, double anchorValue,
            out IInterpolation redSpline, out IInterpolation greenSpline, out IInterpolation blueSpline)
        {
            redSpline = Anchored(indexes, red, redIsRamp, anchorIndex, anchorValue);
            greenSpline = Anchored(indexes, green, greenIsRamp, anchorIndex, anchorValue);
            blueSpline = Anchored(indexes, blue, blueIsRamp, anchorIndex, anchorValue);
        }

        private static IInterpolation Anchored(List<double> indexes, List<double> values, bool isRamp, double anchorIndex, double anchorValue)
        {
            var xs = new List<double>(indexes);
            var ys = new List<double>(values);
            if (isRamp && xs.Count > 0 && anchorIndex < xs.Min())
            {
                xs.Insert(0, anchorIndex);
                ys.Insert(0, anchorValue);
            }
            return GetMostAdvancedSpline(xs, ys, false);
        }
    }
}
