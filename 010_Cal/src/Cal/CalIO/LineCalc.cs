using System;

namespace Cal.CalIO
{
    /// <summary>
    /// Plane (2D) line geometry on coordinate arrays.
    /// </summary>
    public static class LineCalc
    {
        /// <summary>
        /// Crossing of the line through a1, a2 with the line through b1, b2; null when they are
        /// parallel, or with segmentsOnly when the crossing lies off either segment.
        /// </summary>
        public static double[] GetLineIntersect(double[] a1, double[] a2, double[] b1, double[] b2, bool segmentsOnly)
        {
            double rx = a2[0] - a1[0];
            double ry = a2[1] - a1[1];
            double sx = b2[0] - b1[0];
            double sy = b2[1] - b1[1];
            double denom = rx * sy - ry * sx;
            if (denom == 0)
                return null;
            double t = ((b1[0] - a1[0]) * sy - (b1[1] - a1[1]) * sx) / denom;
            double u = ((b1[0] - a1[0]) * ry - (b1[1] - a1[1]) * rx) / denom;
            if (segmentsOnly && (t < 0 || t > 1 || u < 0 || u > 1))
                return null;
            return new[] { a1[0] + t * rx, a1[1] + t * ry };
        }
    }
}
