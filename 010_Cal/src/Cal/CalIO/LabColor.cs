using System;

namespace Cal.CalIO
{
    /// <summary>
    /// Holds a CIE L*a*b* colour and its polar form, computed once in the constructor; X and Y
    /// expose a and b through the interface.
    /// </summary>
    public struct Lab_CH : IL_XY_CH
    {
        // L*a*b*
        public double L
        {
            get; private set;
        }

        public double a
        {
            get; private set;
        }

        public double b
        {
            get; private set;
        }

        // L*C*h°
        public double C
        {
            get; private set;
        }

        public double H
        {
            get; private set;
        }


        public Lab_CH(double L, double a, double b) : this()
        {
            this.L = L;
            this.a = a;
            this.b = b;

            // Chroma is the distance from the neutral axis, e.g. a=3, b=4 gives C=5. A NaN input
            // is reported as zero chroma.
            C = Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
            C = double.IsNaN(C) ? 0 : C;

            // Atan2 returns -180..180 degrees; the wrap below maps it into 0 <= H < 360, e.g. -90
            // becomes 270. A neutral colour (a=b=0) gets hue 0.
            H = Math.Atan2(b, a) * (180 / Math.PI);
            H = double.IsNaN(H) ? 0 : H;
            if (H >= 360)
                H -= 360;
            if (H < 0)
                H += 360;
        }

        double IL_XY_CH.X => a;
        double IL_XY_CH.Y => b;
    }

    /// <summary>
    /// Same polar conversion as Lab_CH, applied to u* and v*, with X and Y exposing U and V.
    /// </summary>
    public struct LUV_CH : IL_XY_CH
    {
        // L*u*v*
        public double L
        {
            get; private set;
        }

        public double U
        {
            get; private set;
        }

        public double V
        {
            get; private set;
        }

        // L*C*h°
        public double C
        {
            get; private set;
        }

        public double H
        {
            get; private set;
        }


        public LUV_CH(double L, double U, double V) : this()
        {
            this.L = L;
            this.U = U;
            this.V = V;

            C = Math.Sqrt(Math.Pow(U, 2) + Math.Pow(V, 2));
            C = double.IsNaN(C) ? 0 : C;

            // Hue is wrapped into 0 <= H < 360 the same way as in Lab_CH.
            H = Math.Atan2(V, U) * (180 / Math.PI);
            H = double.IsNaN(H) ? 0 : H;
            if (H >= 360)
                H -= 360;
            if (H < 0)
                H += 360;
        }

        double IL_XY_CH.X => U;
        double IL_XY_CH.Y => V;
    }

}
