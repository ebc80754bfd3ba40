using System.Collections.Generic;
using System.Drawing;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The Planckian (black body) locus drawn on the CIE charts, from 1667 K to 25000 K, in xy and
    /// in u'v'. The points come from the cubic approximation of the locus by Kim et al.
    /// </summary>
    public static class StaticBlackBody
    {
        public static readonly List<PointF> BlackBodyData_xy = GetLocus(false);
        public static readonly List<PointF> BlackBodyData_uv = GetLocus(true);

        private static List<PointF> GetLocus(bool uv)
        {
            List<PointF> points = new List<PointF>();
            for (double t = 1667.0; t <= 25000.0; t = (t < 1700.0) ? 1700.0 : t + 100.0)
            {
                double x, y;
                Planckian_xy(t, out x, out y);
                if (uv)
                {
                    double d = -2.0 * x + 12.0 * y + 3.0;
                    points.Add(new PointF((float)(4.0 * x / d), (float)(9.0 * y / d)));
                }
                else
                {
                    points.Add(new PointF((float)x, (float)y));
                }
            }
            return points;
        }

        /// <summary>
        /// The chromaticity of a black body at temperature t (1667 K to 25000 K).
        /// </summary>
        public static void Planckian_xy(double t, out double x, out double y)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            if (t <= 4000.0)
            {
                x = -0.2661239e9 / t3 - 0.2343589e6 / t2 + 0.8776956e3 / t + 0.179910;
            }
            else
            {
                x = -3.0258469e9 / t3 + 2.1070379e6 / t2 + 0.2226347e3 / t + 0.240390;
            }

            double x2 = x * x;
            double x3 = x2 * x;
            if (t <= 2222.0)
            {
                y = -1.1063814 * x3 - 1.34811020 * x2 + 2.18555832 * x - 0.20219683;
            }
            else if (t <= 4000.0)
            {
                y = -0.9549476 * x3 - 1.37418593 * x2 + 2.09137015 * x - 0.16748867;
            }
            else
            {
                y = 3.0817580 * x3 - 5.87338670 * x2 + 3.75112997 * x - 0.37001483;
            }
        }
    }
}
