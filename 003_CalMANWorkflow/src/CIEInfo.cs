/*
 * Turns chromaticity coordinates into displayable RGB colours and describes the axes of
 * chromaticity charts. RGBMatrix is built once from a ColorSystem's primaries and white point.
 * XYtoRGB then maps an xy or u′v′ pair through that matrix and wraps the linear result in RGB. RGB
 * keeps the raw components for gamut tests and also derives 0–255 bytes scaled to the brightest
 * component. xyPoint is a coordinate pair with exact equality, and CIEInfo maps a CIEtypes_3D
 * value to axis labels, a scale size and a tick interval.
 */
namespace CalMAN_Workflow
{
    using System;

    using Cal.CalIO;

    /// <summary>
    /// Linear RGB for one chromaticity: the public fields stay unscaled and may be negative, and
    /// the byte properties are for display only.
    /// </summary>
    internal class RGB
    {
        internal double R;
        internal double G;
        internal double B;

        internal RGB(double pR, double pG, double pB)
        {
            R = pR;
            G = pG;
            B = pB;
            // Dividing by the largest component makes the brightest channel 1 before scaling, so a
            // colour shows at full brightness whatever its level. Example: (0.5, 0.25, -0.1)
            // becomes (1, 0.5, -0.2), which gives bytes 255, 128 and 0 after clamping.
            double maxComponent = Math.Max(R, Math.Max(G, B));
            sR = Scale(R / maxComponent);
            sG = Scale(G / maxComponent);
            sB = Scale(B / maxComponent);
        }

        internal byte sR { get; private set; }
        internal byte sG { get; private set; }
        internal byte sB { get; private set; }

        private byte Scale(double value)
        {
            // Clamping to 0..1 first keeps negative or overlarge components inside the byte range.
            // Math.Round rounds halves to even, so 127.5 gives 128.
            double clamped = Math.Max(0d, Math.Min(value, 1d));
            return (byte)Math.Round(255d * clamped);
        }

        /// <summary>
        /// Uses the unscaled fields, because the bytes are clamped and cannot show this. Any
        /// negative component means the chromaticity lies outside the triangle of the matrix's
        /// primaries.
        /// </summary>
        public bool InsideGamut()
        {
            if (R < 0d || G < 0d || B < 0d)
                return false;
            return true;
        }
    }

    internal class RGBMatrix
    {
        private double xr;
        private double yr;
        private double zr;
        private double xg;
        private double yg;
        private double zg;
        private double xb;
        private double yb;
        private double zb;
        private double xw;
        private double yw;
        private double zw;
        private double rx;
        private double ry;
        private double rz;
        private double gx;
        private double gy;
        private double gz;
        private double bx;
        private double by;
        private double bz;
        private double rw;
        private double gw;
        private double bw;

        internal RGBMatrix(ColorSystem cs)
        {
            xr = cs.xRed;
            yr = cs.yRed;
            zr = 1d - (xr + yr);
            xg = cs.xGreen;
            yg = cs.yGreen;
            zg = 1d - (xg + yg);
            xb = cs.xBlue;
            yb = cs.yBlue;
            zb = 1d - (xb + yb);
            xw = cs.xWhite;
            yw = cs.yWhite;
            zw = 1d - (xw + yw);

            // Each row is the cross product of the other two primaries' xyz vectors, which gives
            // the adjugate of the primaries matrix. The red row therefore yields zero for pure
            // green and for pure blue, and likewise for the other rows.
            rx = yg * zb - yb * zg;
            ry = xb * zg - xg * zb;
            rz = xg * yb - xb * yg;
            gx = yb * zr - yr * zb;
            gy = xr * zb - xb * zr;
            gz = xb * yr - xr * yb;
            bx = yr * zg - yg * zr;
            by = xg * zr - xr * zg;
            bz = xr * yg - xg * yr;

            // Projecting the white point onto each row and dividing by yw gives per-channel
            // weights. Dividing the rows by them below makes the white chromaticity come out as R
            // = G = B = yw, so white maps to equal channels and to bytes 255, 255, 255.
            rw = (rx * xw + ry * yw + rz * zw) / yw;
            gw = (gx * xw + gy * yw + gz * zw) / yw;
            bw = (bx * xw + by * yw + bz * zw) / yw;

            rx /= rw;
            ry /= rw;
            rz /= rw;
            gx /= gw;
            gy /= gw;
            gz /= gw;
            bx /= bw;
            by /= bw;
            bz /= bw;
        }

        internal RGB XYtoRGB(double xc, double yc, CIEtypes_3D xyCIEType)
        {
            // Only u′v′ input is converted, using x = 9u/(6u−16v+12) and y = 4v/(6u−16v+12); every
            // other type, including ab, is used as if it were xy. Example: u = 0.1978 and v =
            // 0.4683 give a denominator of 5.694, so x ≈ 0.3126 and y ≈ 0.3290.
            if (xyCIEType == CIEtypes_3D.uv)
            {
                double u = xc;
                double v = yc;
                xc = 9d * u / (6d * u - 16d * v + 12d);
                yc = 4d * v / (6d * u - 16d * v + 12d);
            }
            // z follows from x + y + z = 1, so two coordinates are enough.
            double zc = 1d - (xc + yc);
            double r = rx * xc + ry * yc + rz * zc;
            double g = gx * xc + gy * yc + gz * zc;
            double b = bx * xc + by * yc + bz * zc;
            return new RGB(r, g, b);
        }
    }

    internal class ColorSystem
    {
        internal double xRed;
        internal double yRed;
        internal double xGreen;
        internal double yGreen;
        internal double xBlue;
        internal double yBlue;
        internal double xWhite;
        internal double yWhite;

        /// <summary>
        /// The defaults are the Rec. 709 primaries with the D65 white point.
        /// </summary>
        public ColorSystem()
        {
            xRed = 0.64;
            yRed = 0.33;
            xGreen = 0.3;
            yGreen = 0.6;
            xBlue = 0.15;
            yBlue = 0.06;
            xWhite = 0.3127;
            yWhite = 0.3291;
        }
    }

    public struct xyPoint
    {
        public double X;
        public double Y;

        public xyPoint(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }

        /// <summary>
        /// Compares coordinates exactly, with no tolerance, so values that differ only by
        /// floating-point rounding are unequal.
        /// </summary>
        public static bool operator ==(xyPoint lhObj, xyPoint rhObj)
        {
            if (lhObj.X != rhObj.X)
                return false;
            if (lhObj.Y != rhObj.Y)
                return false;
            return true;
        }

        public static bool operator !=(xyPoint lhObj, xyPoint rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode()
        {
            // Equal points always hash alike; because of the XOR, (a, b) and (b, a) also collide.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Only a boxed xyPoint can be equal; null or any other object returns false.
            return obj.GetType() == typeof(xyPoint) && this == (xyPoint)obj;
        }
    }

    public class CIEInfo
    {
        private const double XYGamutScale = 0.84;
        private const double UVGamutScale = 0.6;
        private const double XYGamutScaleInterval = 0.1;
        private const double UVGamutScaleInterval = 0.1;

        /// <summary>
        /// The field initializers match the xy case, so a CIEtypes_3D value outside the three cases
        /// in SetCIEType keeps these xy settings.
        /// </summary>
        protected CIEtypes_3D theCIEtype = CIEtypes_3D.xy;
        protected string xAxisName = @"x";
        protected string yAxisName = @"y";
        protected double myScaleSize = XYGamutScale;
        protected double myScaleInterval = XYGamutScaleInterval;

        public CIEInfo(CIEtypes_3D newCIEtype)
        {
            SetCIEType(newCIEtype);
        }

        private void SetCIEType(CIEtypes_3D newCIEType)
        {
            theCIEtype = newCIEType;
            switch (newCIEType)
            {
                case CIEtypes_3D.xy:
                    xAxisName = @"x";
                    yAxisName = @"y";
                    myScaleSize = XYGamutScale;
                    myScaleInterval = XYGamutScaleInterval;
                    break;
                case CIEtypes_3D.uv:
                    xAxisName = @"u";
                    yAxisName = @"v";
                    myScaleSize = UVGamutScale;
                    myScaleInterval = UVGamutScaleInterval;
                    break;
                case CIEtypes_3D.ab:
                    xAxisName = @"a";
                    yAxisName = @"b";
                    myScaleSize = 128d;
                    myScaleInterval = 10d;
                    break;
            }
        }

        public CIEtypes_3D CurrentCIEtype { get { return theCIEtype; } }
        public string XAxis { get { return xAxisName; } }
        public string YAxis { get { return yAxisName; } }
        public double ScaleSize { get { return myScaleSize; } }
        public double ScaleInterval { get { return myScaleInterval; } }

        /// <summary>
        /// Shared instances for the two chromaticity types, created when CIEInfo is first used.
        /// </summary>
        public static CIEInfo xy = new CIEInfo(CIEtypes_3D.xy);
        public static CIEInfo uv = new CIEInfo(CIEtypes_3D.uv);
    }
}
