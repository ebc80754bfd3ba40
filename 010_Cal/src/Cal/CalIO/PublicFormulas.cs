/*
 * Provides colour and geometry math. PublicFormulas is a thin static facade that forwards each
 * call to Formulas or Colorspace, dropping outputs it does not expose. The Formulas overloads wrap
 * the double-based conversions in value types such as XYZ, XnYnZn, LinearRGB, Lab_CH and LUV_CH.
 * They route RGB and XYZ conversions through an IGamutConversionSpace, adding an IGammaFormula
 * where stimulus values are involved. They also provide ICtCp through an LMS matrix and PQ
 * encoding, 2D line helpers on PointD, 3D distances, and integration of a spectrum into
 * chromaticity.
 */
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using System;
using System.Drawing;

namespace Cal.CalIO
{
    public static class PublicFormulas
    {
        public static void LuvXYZ(double L, double u, double v,
                           double Xr, double Yr, double Zr,
                           out double X, out double Y, out double Z)
        {
            Formulas.LuvXYZ(L, u, v, Xr, Yr, Zr, out X, out Y, out Z);
        }

        public static void xy(double X, double Y, double Z,
                         out double x, out double y)
        {
            // Formulas.xyz also yields a third value, which is discarded so only the chromaticity
            // pair is returned.
            double Y_mass;
            Formulas.xyz(X, Y, Z, out x, out y, out Y_mass);
        }

        public static void XZ(double x, double y, double Y,
                            out double X, out double Z)
        {
            Formulas.XZ(x, y, Y, out X, out Z);
        }

        public static void XYZtoRGB_(double Xn, double Yn, double Zn, IGamutConversionSpace gamut,
                                    out double linearRedStim, out double linearGreenStim, out double linearBlueStim)
        {
            Formulas.XYZtoRGB_(Xn, Yn, Zn, gamut, out linearRedStim, out linearGreenStim, out linearBlueStim);
        }

        public static ulong EncodeRGB_Index(ushort red, ushort green, ushort blue)
        {
            return Colorspace.EncodeRGB_Index(red, green, blue);
        }

        public static void DecodeIndexRGB(ulong index, out ushort red, out ushort green, out ushort blue)
        {
            Colorspace.DecodeIndexRGB(index, out red, out green, out blue);
        }
    }

    /// <summary>
    /// The Formulas overloads over the colour value types (XYZ, XnYnZn, LinearRGB, Lab_CH, ...).
    /// </summary>
    public static partial class Formulas
    {
        #region XYZ and RGB

        public static XYZ XZ(double x, double y, double Y)
        {
            // Y is passed through unchanged as the middle component; only X and Z are derived.
            XZ(x, y, Y, out double X, out double Z);
            return new XYZ(X, Y, Z);
        }

        public static XnYnZn RGBtoXYZ_(LinearRGB linearRGB, IGamutConversionSpace gamut, double maxY)
        {
            // The gamut turns linear RGB into XYZ at maxY. The result is copied into a concrete
            // XnYnZn, whatever IXnYnZn type the gamut returns.
            IXnYnZn xyz = gamut.GetXYZ(linearRGB, maxY);
            return new XnYnZn(xyz.Xn, xyz.Yn, xyz.Zn);
        }

        public static void RGBtoXYZ_(double linearRed, double linearGreen, double linearBlue, IGamutConversionSpace gamut, double maxY,
                                     out double Xn, out double Yn, out double Zn)
        {
            XnYnZn xyz = RGBtoXYZ_(new LinearRGB(linearRed, linearGreen, linearBlue), gamut, maxY);
            Xn = xyz.Xn;
            Yn = xyz.Yn;
            Zn = xyz.Zn;
        }

        /// <summary>
        /// Stimulus RGB through the gamma formula to linear RGB, then to XYZ.
        /// </summary>
        public static XnYnZn RGBtoXYZ_(StimulusRGB stimulusRGB, IGamutConversionSpace gamut, IGammaFormula gamma, double minY, double maxY)
        {
            // Linearises with the gamma formula between minY and maxY first.
            // ConvertSignalStimToTargetXYZ below makes this same call under another name.
            return RGBtoXYZ_(stimulusRGB.GetLinear(gamma, minY, maxY), gamut, maxY);
        }

        public static XnYnZn ConvertSignalStimToTargetXYZ(StimulusRGB stimulusRGB, IGamutConversionSpace gamut, IGammaFormula gamma, double minY, double maxY)
        {
            return RGBtoXYZ_(stimulusRGB, gamut, gamma, minY, maxY);
        }

        public static void XYZtoRGB_(double Xn, double Yn, double Zn, IGamutConversionSpace gamut,
                                     out double linearRedStim, out double linearGreenStim, out double linearBlueStim)
        {
            LinearRGB rgb = gamut.GetRGB(new XnYnZn(Xn, Yn, Zn));
            linearRedStim = rgb.LinearRed;
            linearGreenStim = rgb.LinearGreen;
            linearBlueStim = rgb.LinearBlue;
        }

        public static LinearRGB XYZtoRGB_(IXnYnZn xyz, IGamutConversionSpace gamut)
        {
            return gamut.GetRGB(xyz);
        }

        /// <summary>
        /// XYZ to linear RGB, then through the gamma formula's OETF to stimulus RGB.
        /// </summary>
        public static StimulusRGB XYZtoRGB_(IXnYnZn xyz, IGamutConversionSpace gamut, IGammaFormula gamma, double minY, double maxY)
        {
            // Each linear channel goes through the gamma formula's OETF separately, using the same
            // minY and maxY.
            LinearRGB rgb = gamut.GetRGB(xyz);
            return new StimulusRGB(gamma.OETF(rgb.LinearRed, minY, maxY), gamma.OETF(rgb.LinearGreen, minY, maxY), gamma.OETF(rgb.LinearBlue, minY, maxY));
        }

        /// <summary>
        /// Highest relative luminance the gamut reaches at chromaticity x, y.
        /// </summary>
        public static double GetGamutYnMax(double x, double y, CalGamut gamut, double maxY, double minYn)
        {
            // Builds the colour at that chromaticity with Yn 1, then asks the gamut for its linear
            // RGB; the largest channel is the one that clips first. If the largest channel is 2.0,
            // the gamut reaches only Yn 0.5 there. A zero or negative maximum returns 0.
            XZ(x, y, 1.0, out double Xn, out double Zn);
            LinearRGB rgb = gamut.GetRGB(new XnYnZn(Xn, 1.0, Zn));
            double max = Math.Max(rgb.LinearRed, Math.Max(rgb.LinearGreen, rgb.LinearBlue));
            return max > 0 ? 1.0 / max : 0.0;
        }

        public static LinearRGB LabtoRGB(double L, double a, double b, CalGamut gamut)
        {
            // Converts Lab to XnYnZn against the gamut's own white before the gamut maps it to
            // linear RGB.
            return gamut.GetRGB(Lab_To_XnYnZn(new Lab_CH(L, a, b), gamut.White));
        }

        /// <summary>
        /// (value - min) / span on each channel.
        /// </summary>
        public static LinearRGB NormalizeRGB(LinearRGB rgb, double span, double min)
        {
            // With min 0.1 and span 0.8, a channel of 0.9 becomes 1.0 and a channel of 0.1 becomes
            // 0.
            return new LinearRGB((rgb.LinearRed - min) / span, (rgb.LinearGreen - min) / span, (rgb.LinearBlue - min) / span);
        }

        /// <summary>
        /// sRGB-encoded 8-bit colour of a linear RGB, clipped to 0..1.
        /// </summary>
        public static Color LinearRGB_to_sRGB_Color(LinearRGB rgb)
        {
            return Color.FromArgb(255, sRGB_Byte(rgb.LinearRed), sRGB_Byte(rgb.LinearGreen), sRGB_Byte(rgb.LinearBlue));
        }

        private static int sRGB_Byte(double linear)
        {
            // Clips to 0..1, then applies the sRGB transfer: linear at or below 0.0031308, a 1/2.4
            // power above. For example, 0.5 encodes to about 0.7354, which times 255 is about
            // 187.5 and rounds to 188. An input of 0.002 encodes to about 0.0258, which rounds to
            // 7.
            linear = Math.Max(0.0, Math.Min(1.0, linear));
            double v = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1.0 / 2.4) - 0.055;
            return (int)Math.Round(v * 255.0);
        }

        #endregion

        #region Lab, Luv, DeltaE

        public static Lab_CH LabCH(IXnYnZn xyz, IXnYnZn white)
        {
            // Keeps only L, a and b; the two extra outputs of the double overload are discarded.
            LabCH(xyz.Xn, xyz.Yn, xyz.Zn, white.Xn, white.Yn, white.Zn, out double L, out double a, out double b, out _, out _);
            return new Lab_CH(L, a, b);
        }

        public static XnYnZn Lab_To_XnYnZn(Lab_CH lab, IXnYnZn white)
        {
            LabXYZ(lab.L, lab.a, lab.b, white.Xn, white.Yn, white.Zn, out double X, out double Y, out double Z);
            return new XnYnZn(X, Y, Z);
        }

        public static LUV_CH LuvCH(IXnYnZn xyz, IXnYnZn white)
        {
            LuvLUV(xyz.Xn, xyz.Yn, xyz.Zn, white.Xn, white.Yn, white.Zn, out double L, out double u, out double v);
            return new LUV_CH(L, u, v);
        }

        public static double DeltaE2000(Lab_CH lab1, Lab_CH lab2)
        {
            return DeltaE2000(lab1.L, lab1.a, lab1.b, lab2.L, lab2.a, lab2.b);
        }

        #endregion

        #region ICtCp (BT.2100, PQ)

        /// <summary>
        /// Each row gives L, M or S as a weighted sum of absolute X, Y and Z. ICtCp_PQtoXYZ inverts
        /// this same matrix.
        /// </summary>
        private static readonly double[,] XYZ_To_LMS = new double[,]
        {
            { 0.3592, 0.6976, -0.0358 },
            { -0.1922, 1.1004, 0.0755 },
            { 0.0070, 0.0749, 0.8434 },
        };

        public static LMS XYZtoLMS(XYZ xyz)
        {
            var lms = MultiplyByMatrix(XYZ_To_LMS, xyz.X, xyz.Y, xyz.Z);
            return new LMS(lms.Item1, lms.Item2, lms.Item3);
        }

        /// <summary>
        /// ICtCp of PQ-encoded L'M'S'.
        /// </summary>
        public static ICtCp LMStoICtCp(StimulusLMS lms)
        {
            return new ICtCp(0.5 * lms.L + 0.5 * lms.M,
                             (6610.0 * lms.L - 13613.0 * lms.M + 7003.0 * lms.S) / 4096.0,
                             (17933.0 * lms.L - 17390.0 * lms.M - 543.0 * lms.S) / 4096.0);
        }

        /// <summary>
        /// ICtCp of an absolute XYZ (cd/m²).
        /// </summary>
        public static ICtCp XYZtoICtCp_PQ(XYZ xyz)
        {
            LMS lms = XYZtoLMS(xyz);
            // PQ-encodes each LMS channel from absolute cd/m² before the ICtCp matrix is applied,
            // so the input must be absolute rather than normalised.
            return LMStoICtCp(new StimulusLMS(Gamma_ST2084.NitsToPQPerc(lms.L), Gamma_ST2084.NitsToPQPerc(lms.M), Gamma_ST2084.NitsToPQPerc(lms.S)));
        }

        /// <summary>
        /// ICtCp scaled so a distance is a DeltaE ITP at 240 (the inverse of ICtCp.FromScaled240).
        /// </summary>
        public static ICtCp XYZtoICtCp_PQ_Scaled_240(XYZ xyz)
        {
            ICtCp i = XYZtoICtCp_PQ(xyz);
            return new ICtCp(i.I * 240.0, i.Ct * 240.0 * 0.5, i.Cp * 240.0);
        }

        /// <summary>
        /// ICtCp scaled so a distance is a DeltaE ITP at 720 (the inverse of ICtCp.FromScaled720).
        /// </summary>
        public static ICtCp XYZtoICtCp_PQ_Scaled_720(XYZ xyz)
        {
            ICtCp i = XYZtoICtCp_PQ(xyz);
            return new ICtCp(i.I * 720.0, i.Ct * 720.0 * 0.5, i.Cp * 720.0);
        }

        /// <summary>
        /// Absolute XYZ (cd/m²) of an ICtCp.
        /// </summary>
        public static XYZ ICtCp_PQtoXYZ(ICtCp ictcp)
        {
            // Reverses XYZtoICtCp_PQ. The ICtCp matrix is inverted to recover PQ L'M'S', which are
            // decoded to cd/m² and sent through the inverted XYZ-to-LMS matrix. Both inverses are
            // rebuilt on every call.
            double[,] toLMS_PQ = new double[,]
            {
                { 0.5, 0.5, 0.0 },
                { 6610.0 / 4096.0, -13613.0 / 4096.0, 7003.0 / 4096.0 },
                { 17933.0 / 4096.0, -17390.0 / 4096.0, -543.0 / 4096.0 },
            };
            CreateInverseMatrix(toLMS_PQ, out double[,] fromICtCp);
            var pq = MultiplyByMatrix(fromICtCp, ictcp.I, ictcp.Ct, ictcp.Cp);
            CreateInverseMatrix(XYZ_To_LMS, out double[,] toXYZ);
            var xyz = MultiplyByMatrix(toXYZ, Gamma_ST2084.PQPercToNits(pq.Item1), Gamma_ST2084.PQPercToNits(pq.Item2), Gamma_ST2084.PQPercToNits(pq.Item3));
            return new XYZ(xyz.Item1, xyz.Item2, xyz.Item3);
        }

        #endregion

        #region Lines

        /// <summary>
        /// Y at x on the line through p1 and p2.
        /// </summary>
        public static double GetYonLine(double x, PointD p1, PointD p2)
        {
            // A vertical line returns p1.Y instead of dividing by zero. On the line through (0,0)
            // and (2,4), x 1 gives 2.
            if (p2.X == p1.X)
                return p1.Y;
            return p1.Y + (x - p1.X) * (p2.Y - p1.Y) / (p2.X - p1.X);
        }

        /// <summary>
        /// X at y on the line through p1 and p2.
        /// </summary>
        public static double GetXonLine(double y, PointD p1, PointD p2)
        {
            // A horizontal line returns p1.X; otherwise this mirrors GetYonLine. On the line
            // through (0,0) and (2,4), y 2 gives 1.
            if (p2.Y == p1.Y)
                return p1.X;
            return p1.X + (y - p1.Y) * (p2.X - p1.X) / (p2.Y - p1.Y);
        }

        /// <summary>
        /// Crossing of the line through a1, a2 with the line through b1, b2 (NaN when parallel).
        /// </summary>
        public static PointD GetLineIntersect(PointD a1, PointD a2, PointD b1, PointD b2)
        {
            // d is the determinant of the two direction vectors; zero means the lines are parallel
            // or the same. For a from (0,0) to (1,1) and b from (0,1) to (1,0): d = -2, ca = 0, cb
            // = -1, which gives the point (0.5, 0.5).
            double d = (a1.X - a2.X) * (b1.Y - b2.Y) - (a1.Y - a2.Y) * (b1.X - b2.X);
            if (d == 0)
                return new PointD(double.NaN, double.NaN);
            double ca = a1.X * a2.Y - a1.Y * a2.X;
            double cb = b1.X * b2.Y - b1.Y * b2.X;
            return new PointD((ca * (b1.X - b2.X) - (a1.X - a2.X) * cb) / d, (ca * (b1.Y - b2.Y) - (a1.Y - a2.Y) * cb) / d);
        }

        public static double LineDistance(PointD p1, PointD p2)
        {
            // Euclidean distance; (0,0) to (3,4) is 5.
            return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }

        public static double LineDistance(Point3D p1, Point3D p2)
        {
            return Math.Sqrt(LineDistanceSquared(p1, p2));
        }

        /// <summary>
        /// Skips the square root, so distances can be compared directly on these squared values.
        /// </summary>
        public static double LineDistanceSquared(Point3D p1, Point3D p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double dz = p2.Z - p1.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        #endregion

        #region Spectra

        public static IColorMatchingFunction GetColorMatchingFunction(ColorMatchingFunction function)
        {
            // Any value not listed falls back to StandardObserver.TwoDegObserver.
            switch (function)
            {
                case ColorMatchingFunction.StandardObserver_10_Degree:
                    return StandardObserver.TenDegObserver;
                case ColorMatchingFunction.JuddAndVos_ModifiedCIE_2_Degree:
                    return StandardObserver.TwoDeg_JuddVos;
                case ColorMatchingFunction.CIE_170:
                    return CIE_170.Standard_CIE_170;
                case ColorMatchingFunction.CIE_170_Schanda_Csuti:
                    return CIE_170.CIE_170_Schanda_Csuti;
                case ColorMatchingFunction.CIE_2015_2_Degree:
                    return StilesBurch.TwoDegObserver;
                case ColorMatchingFunction.CIE_2015_10_Degree:
                    return StilesBurch.TenDegObserver;
                case ColorMatchingFunction.Apple_CMF:
                    return Apple_CMF.Apple_Color_Match;
                default:
                    return StandardObserver.TwoDegObserver;
            }
        }

        /// <summary>
        /// Chromaticity of an illuminant's spectrum seen through a colour matching function.
        /// </summary>
        public static void Illuminant_To_xy(IColorMatchingFunction function, Illuminant illuminant, out double x, out double y)
        {
            double X = 0, Y = 0, Z = 0;
            // Integrates only over wavelengths covered by both the matching function and the
            // illuminant, stepping by the function's CalcWidth. The first and last distribution
            // entries are taken as the illuminant's range.
            double start = Math.Max(function.Min_nm, illuminant.Distribution[0].NM);
            double stop = Math.Min(function.Max_nm, illuminant.Distribution[illuminant.Distribution.Count - 1].NM);
            for (double nm = start; nm <= stop; nm += function.CalcWidth)
            {
                double s = illuminant.Func_Intesity(nm);
                X += s * function.Func_X(nm);
                Y += s * function.Func_Y(nm);
                Z += s * function.Func_Z(nm);
            }
            // Only the ratios matter for x and y, so the sums are not normalised first.
            xyz(X, Y, Z, out x, out y, out _);
        }

        public static void ConvertSpectrumToXYZ(ColorMatchingFunction function, ISpectralData spectrumData, ref double X, ref double Y, ref double Z)
        {
            // X, Y and Z are overwritten; their incoming values are not used.
            ColorMatching.CalculateXYZ(GetColorMatchingFunction(function), spectrumData, out X, out Y, out Z);
        }

        #endregion
    }
}
