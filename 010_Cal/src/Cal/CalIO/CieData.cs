/*
 * Converts chromaticity points into displayable RGB. ColorSystem supplies xy coordinates for the
 * primaries and the white point. RGBMatrix turns them into a white-balanced xyz-to-RGB matrix, and
 * its XYtoRGB applies that matrix to an xy or uv point. The result is an RGB that keeps the raw
 * channel values and also byte copies scaled for display. xyPoint is a value pair compared by
 * exact coordinates, and CIEInfo gives the axis names, scale extent and tick interval for each
 * chart type, with shared xy and uv instances.
 */
using System;
using System.Linq;

using CalAppPlatform;

namespace Cal.CalIO
{
    class RGB
    {
        /// <summary>
        /// Raw channel values are kept unclamped so InsideGamut can see negatives, while sR, sG and
        /// sB hold the byte versions.
        /// </summary>
        internal Double R;
        internal Double G;
        internal Double B;

        /// <summary>
        /// With scaleValues, each channel is divided by the largest, so the brightest channel
        /// becomes 255; for example (0.2, 0.4, 0.1) gives 0.5, 1 and 0.25, which become bytes 128,
        /// 255 and 64. Without it, each value is read as already lying in 0..1.
        /// </summary>
        internal RGB(Double pR, Double pG, Double pB, bool scaleValues = true)
        {
            R = pR;
            G = pG;
            B = pB;
            if (scaleValues)
            {
                Double max = Math.Max(R, Math.Max(G, B));
                sR = ConvertToByte(R / max);
                sG = ConvertToByte(G / max);
                sB = ConvertToByte(B / max);
            }
            else
            {
                sR = ConvertToByte(R);
                sG = ConvertToByte(G);
                sB = ConvertToByte(B);
            }
        }

        internal Byte sR { get; private set; }
        internal Byte sG { get; private set; }
        internal Byte sB { get; private set; }

        private Byte ConvertToByte(Double value)
        {
            // Clamping to 0..1 before scaling makes negative channels 0 and channels above 1 equal
            // 255, so the byte cast never wraps.
            var bounded = Math.Max(0.0, Math.Min(value, 1.0));
            return (Byte)Math.Round(255.0 * bounded);
        }

        public bool InsideGamut()
        {
            // Only a negative channel counts as outside the gamut; a channel above 1 is not
            // rejected here.
            if (R < 0 | G < 0 | B < 0)
            {
                return false;
            }
            return true;
        }
    }

    class RGBMatrix
    {
        Double xr, yr, zr;
        Double xg, yg, zg;
        Double xb, yb, zb;
        Double xw, yw, zw;

        Double rx, ry, rz;
        Double gx, gy, gz;
        Double bx, by, bz;

        Double rw, gw, bw;

        internal RGBMatrix(ColorSystem cs)
        {
            // xyz - xy coordinates of the device's RGB primaries and whitepoint as defined in the ClorSystem class
            xr = cs.xRed;
            yr = cs.yRed;
            // z follows from x + y + z = 1 for chromaticity coordinates; the same holds for the
            // other three points.
            zr = 1.0 - (xr + yr);
            xg = cs.xGreen;
            yg = cs.yGreen;
            zg = 1.0 - (xg + yg);
            xb = cs.xBlue;
            yb = cs.yBlue;
            zb = 1.0 - (xb + yb);
            xw = cs.xWhite;
            yw = cs.yWhite;
            zw = 1.0 - (xw + yw);

            // r,g,b - RGB primaries matrix
            rx = (yg * zb) - (yb * zg);
            // Each row is the cross product of the other two primaries' xyz vectors. These rows
            // form the adjugate of the primaries matrix, which inverts it up to a shared
            // determinant factor, so a point on one primary gives zero in the other two channels.
            ry = (xb * zg) - (xg * zb);
            rz = (xg * yb) - (xb * yg);
            gx = (yb * zr) - (yr * zb);
            gy = (xr * zb) - (xb * zr);
            gz = (xb * yr) - (xr * yb);
            bx = (yr * zg) - (yg * zr);
            by = (xg * zr) - (xr * zg);
            bz = (xr * yg) - (xg * yr);

            // w - white point matrix
            rw = ((rx * xw) + (ry * yw) + (rz * zw)) / yw;
            // Each weight is the white point's share of one channel per unit y. Dividing every row
            // by its weight below makes the white point come out as R = G = B = yw, which then
            // scales to bytes 255, 255, 255.
            gw = ((gx * xw) + (gy * yw) + (gz * zw)) / yw;
            bw = ((bx * xw) + (by * yw) + (bz * zw)) / yw;

            // xyz/rgb matrix, correctedf for the whitepoint
            rx = rx / rw;
            ry = ry / rw;
            rz = rz / rw;
            gx = gx / gw;
            gy = gy / gw;
            gz = gz / gw;
            bx = bx / bw;
            by = by / bw;
            bz = bz / bw;
        }

        internal RGB XYtoRGB(Double xc, Double yc, CIEtypes_3D xyCIEType)
        {
            Double R, G, B;
            // convert UV to xy coordinates
            if (xyCIEType == CIEtypes_3D.uv)
            {
                // A uv point is first turned into xy; for example u = 0.2 and v = 0.45 give a
                // denominator of 1.2 - 7.2 + 12 = 6.0, so x = 1.8 / 6 = 0.3 and y = 0.3.
                Double u = xc;
                Double v = yc;
                xc = (9.0 * u) / ((6.0 * u) - (16.0 * v) + 12.0);
                yc = (4.0 * v) / ((6.0 * u) - (16.0 * v) + 12.0);
            }
            // calculate z for the specified xy point
            Double zc = 1.0 - (xc + yc);
            // A negative channel means the point lies outside the triangle of the primaries, which
            // RGB.InsideGamut then reports; the returned RGB is scaled to its largest channel.
            R = (rx * xc) + (ry * yc) + (rz * zc);
            G = (gx * xc) + (gy * yc) + (gz * zc);
            B = (bx * xc) + (by * yc) + (bz * zc);
            return new RGB(R, G, B);
        }
    }

    /// <summary>
    /// A new ColorSystem starts with these fixed primary and white chromaticities; the fields stay
    /// writable inside the assembly.
    /// </summary>
    class ColorSystem
    {
        internal Double xRed, yRed;
        internal Double xGreen, yGreen;
        internal Double xBlue, yBlue;
        internal Double xWhite, yWhite;

        public ColorSystem()
        {
            xRed = 0.64;
            yRed = 0.33;
            xGreen = 0.30;
            yGreen = 0.60;
            xBlue = 0.15;
            yBlue = 0.06;
            xWhite = 0.3127;
            yWhite = 0.3291;
        }
    }

    public struct xyPoint
    {
        public double X, Y;

        /// <summary>
        /// Two points are equal only when both coordinates match exactly, with no tolerance.
        /// </summary>
        public static bool operator ==(xyPoint lhObj, xyPoint rhObj)
        {
            // Ensure null references won't screw up the check.
            if ((object)lhObj == null || (object)rhObj == null)
            {
                return (object)lhObj == (object)rhObj;
            }

            if (lhObj.X != rhObj.X)
            {
                return false;
            }

            if (lhObj.Y != rhObj.Y)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(xyPoint lhObj, xyPoint rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode()
        {
            // The hash is the XOR of the two coordinate hashes, so equal points hash alike, and
            // points with swapped coordinates also collide.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The exact type check rejects other boxed values before the unboxing cast below.
            if (obj.GetType() != typeof(xyPoint))
            {
                return false;
            }

            return this == (xyPoint)obj;
        }

        public xyPoint(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }

    public class CIEInfo
    {
        // CIE boundaries
        const double XYGamutScale = 0.84;
        const double UVGamutScale = 0.6;
        const double XYGamutScaleInterval = 0.1;
        const double UVGamutScaleInterval = 0.1;

        protected CIEtypes_3D theCIEtype = CIEtypes_3D.xy;
        protected string xAxisName = "x";
        protected string yAxisName = "y";
        protected Double myScaleSize = XYGamutScale;
        protected Double myScaleInterval = XYGamutScaleInterval;

        public CIEInfo(CIEtypes_3D newCIEtype)
        {
            SetCIEType(newCIEtype);
        }

        private void SetCIEType(CIEtypes_3D newCIEType)
        {
            theCIEtype = newCIEType;

            // The field defaults match the xy case, so a CIEtypes_3D value with no case here keeps
            // the xy axis names and scale while theCIEtype still records the new value.
            switch (newCIEType)
            {
                case CIEtypes_3D.xy:
                    xAxisName = "x";
                    yAxisName = "y";
                    myScaleSize = XYGamutScale;
                    myScaleInterval = XYGamutScaleInterval;
                    break;

                case CIEtypes_3D.uv:
                    xAxisName = "u";
                    yAxisName = "v";
                    myScaleSize = UVGamutScale;
                    myScaleInterval = UVGamutScaleInterval;
                    break;

                case CIEtypes_3D.ab:
                    xAxisName = "a";
                    yAxisName = "b";
                    // ab and abRSS use literal extents and intervals rather than the named
                    // constants above.
                    myScaleSize = 128.0;
                    myScaleInterval = 10.0;
                    break;

                case CIEtypes_3D.abRSS:
                    xAxisName = "a";
                    yAxisName = "b";
                    myScaleSize = 1100.0;
                    myScaleInterval = 10.0;
                    break;
            }
        }

        public CIEtypes_3D CurrentCIEtype
        {
            get { return theCIEtype; }
        }

        public string XAxis
        {
            get { return xAxisName; }
        }

        public string YAxis
        {
            get { return yAxisName; }
        }

        public Double ScaleSize
        {
            get { return myScaleSize; }
        }

        public Double ScaleInterval
        {
            get { return myScaleInterval; }
        }

        /// <summary>
        /// These shared instances for the two chromaticity chart types are built once, when the
        /// class is first used.
        /// </summary>
        static public CIEInfo xy = new CIEInfo(CIEtypes_3D.xy);
        static public CIEInfo uv = new CIEInfo(CIEtypes_3D.uv);
    }
}
