using System;

namespace Cal.CalIO.ColorSpace
{
    /// <summary>
    /// A point of the a*b* plane with its lightness L; theta is its hue angle in degrees (0..360).
    /// </summary>
    public class LPoint
    {
        public LPoint(double a, double b)
        {
            this.a = a;
            this.b = b;
        }

        public LPoint(double a, double b, double L)
            : this(a, b)
        {
            this.L = L;
        }

        public double a { get; set; }

        public double b { get; set; }

        public double L { get; set; }

        public double X { get { return a; } }

        public double Y { get { return b; } }

        /// <summary>
        /// Chroma: the distance from the neutral axis.
        /// </summary>
        public double r { get { return Math.Sqrt(a * a + b * b); } }

        public double theta
        {
            get
            {
                double h = Math.Atan2(b, a) * 180.0 / Math.PI;
                return h < 0 ? h + 360.0 : h;
            }
        }
    }
}
