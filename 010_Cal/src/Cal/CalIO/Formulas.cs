using System;
using System.Collections.Generic;

namespace Cal.CalIO
{
    /// <summary>
    /// Colour science on plain numbers: chromaticity, CIE L*a*b* / L*u*v*, DICOM JND, correlated
    /// colour temperature, 3x3 matrices and line geometry. The overloads over the colour value
    /// types are in PublicFormulas.cs.
    /// </summary>
    public static partial class Formulas
    {
        private const double LabEpsilon = 216.0 / 24389.0;
        private const double LabKappa = 24389.0 / 27.0;

        #region Chromaticity

        /// <summary>
        /// X and Z from chromaticity x, y and luminance Y; y of 0 gives X = Z = 0.
        /// </summary>
        public static void XZ(double x, double y, double Y, out double X, out double Z)
        {
            if (y == 0)
            {
                X = 0;
                Z = 0;
                return;
            }
            X = x * Y / y;
            Z = (1.0 - x - y) * Y / y;
        }

        /// <summary>
        /// X and Z from chromaticity x, y and luminance Y in decimal; y of 0 gives X = Z = 0.
        /// </summary>
        public static void XZ(decimal x, decimal y, decimal Y, out decimal X, out decimal Z)
        {
            if (y == 0)
            {
                X = 0;
                Z = 0;
                return;
            }
            X = x * Y / y;
            Z = (1M - x - y) * Y / y;
        }

        /// <summary>
        /// Chromaticity x, y, z of a tristimulus value in decimal; a zero sum gives 0, 0, 0.
        /// </summary>
        public static void xyz(decimal X, decimal Y, decimal Z, out decimal x, out decimal y, out decimal z)
        {
            decimal sum = X + Y + Z;
            if (sum == 0)
            {
                x = 0;
                y = 0;
                z = 0;
                return;
            }
            x = X / sum;
            y = Y / sum;
            z = Z / sum;
        }

        /// <summary>
        /// Chromaticity x, y, z of a tristimulus value; a zero sum gives 0, 0, 0.
        /// </summary>
        public static void xyz(double X, double Y, double Z, out double x, out double y, out double z)
        {
            double sum = X + Y + Z;
            if (sum == 0)
            {
                x = 0;
                y = 0;
                z = 0;
                return;
            }
            x = X / sum;
            y = Y / sum;
            z = Z / sum;
        }

        /// <summary>
        /// CIE 1976 u', v' of a tristimulus value; w is 1 - u' - v'.
        /// </summary>
        public static void Luv(double X, double Y, double Z, out double w, out double u, out double v)
        {
            double d = X + 15.0 * Y + 3.0 * Z;
            if (d == 0)
            {
                u = 0;
                v = 0;
            }
            else
            {
                u = 4.0 * X / d;
                v = 9.0 * Y / d;
            }
            w = 1.0 - u - v;
        }

        /// <summary>
        /// x, y from CIE 1976 u', v'.
        /// </summary>
        public static void uv_to_xy(double u, double v, out double x, out double y)
        {
            double d = 6.0 * u - 16.0 * v + 12.0;
            if (d == 0)
            {
                x = 0;
                y = 0;
                return;
            }
            x = 9.0 * u / d;
            y = 4.0 * v / d;
        }

        #endregion

        #region Luminance units

        /// <summary>
        /// cd/m² to foot-lamberts.
        /// </summary>
        public static double ftL(double cdm2)
        {
            return cdm2 / 3.4262590996353905;
        }

        /// <summary>
        /// Lux to foot-candles.
        /// </summary>
        public static double ftC(double lux)
        {
            return lux / 10.763910416709722;
        }

        #endregion

        #region CIE L*a*b* and L*u*v*

        private static double LabF(double t)
        {
            return t > LabEpsilon ? Math.Pow(t, 1.0 / 3.0) : (LabKappa * t + 16.0) / 116.0;
        }

        private static double LabFInverse(double f)
        {
            double t = f * f * f;
            return t > LabEpsilon ? t : (116.0 * f - 16.0) / LabKappa;
        }

        /// <summary>
        /// CIE L* of a luminance relative to white (1 = white).
        /// </summary>
        public static double Yn_To_L(double Yn)
        {
            return 116.0 * LabF(Yn) - 16.0;
        }

        /// <summary>
        /// CIE L*a*b* and its chroma and hue (degrees 0..360) of X, Y, Z against the white Xw, Yw, Zw.
        /// </summary>
        public static void LabCH(double X, double Y, double Z, double Xw, double Yw, double Zw,
                                 out double L, out double a, out double b, out double C, out double H)
        {
            double fx = LabF(X / Xw);
            double fy = LabF(Y / Yw);
            double fz = LabF(Z / Zw);
            L = 116.0 * fy - 16.0;
            a = 500.0 * (fx - fy);
            b = 200.0 * (fy - fz);
            C = Math.Sqrt(a * a + b * b);
            H = Math.Atan2(b, a) * 180.0 / Math.PI;
            if (H < 0)
                H += 360.0;
        }

        /// <summary>
        /// X, Y, Z of CIE L*a*b* against the white Xw, Yw, Zw.
        /// </summary>
        private static void LabXYZ(double L, double a, double b, double Xw, double Yw, double Zw,
                                  out double X, out double Y, out double Z)
        {
            double fy = (L + 16.0) / 116.0;
            double fx = fy + a / 500.0;
            double fz = fy - b / 200.0;
            X = LabFInverse(fx) * Xw;
            Y = (L > LabKappa * LabEpsilon ? fy * fy * fy : L / LabKappa) * Yw;
            Z = LabFInverse(fz) * Zw;
        }

        /// <summary>
        /// CIE L*u*v* of X, Y, Z against the white Xr, Yr, Zr.
        /// </summary>
        private static void LuvLUV(double X, double Y, double Z, double Xr, double Yr, double Zr,
                                  out double L, out double u, out double v)
        {
            Luv(X, Y, Z, out _, out double up, out double vp);
            Luv(Xr, Yr, Zr, out _, out double upr, out double vpr);
            L = Yn_To_L(Y / Yr);
            u = 13.0 * L * (up - upr);
            v = 13.0 * L * (vp - vpr);
        }

        /// <summary>
        /// X, Y, Z of CIE L*u*v* against the white Xr, Yr, Zr.
        /// </summary>
        public static void LuvXYZ(double L, double u, double v, double Xr, double Yr, double Zr,
                                  out double X, out double Y, out double Z)
        {
            if (L <= 0)
            {
                X = 0;
                Y = 0;
                Z = 0;
                return;
            }
            Luv(Xr, Yr, Zr, out _, out double upr, out double vpr);
            double up = u / (13.0 * L) + upr;
            double vp = v / (13.0 * L) + vpr;
            double fy = (L + 16.0) / 116.0;
            Y = (L > LabKappa * LabEpsilon ? fy * fy * fy : L / LabKappa) * Yr;
            if (vp == 0)
            {
                X = 0;
                Z = 0;
                return;
            }
            X = Y * 9.0 * up / (4.0 * vp);
            Z = Y * (12.0 - 3.0 * up - 20.0 * vp) / (4.0 * vp);
        }

        /// <summary>
        /// a, b of a chroma and hue in degrees.
        /// </summary>
        public static void CH_to_coords(double C, double H, out double a, out double b)
        {
            double h = degreesToRadians(H);
            a = C * Math.Cos(h);
            b = C * Math.Sin(h);
        }

        /// <summary>
        /// CIEDE2000 colour difference of two L*a*b* colours (kL = kC = kH = 1).
        /// </summary>
        public static double DeltaE2000(double L1, double a1, double b1, double L2, double a2, double b2)
        {
            double C1 = Math.Sqrt(a1 * a1 + b1 * b1);
            double C2 = Math.Sqrt(a2 * a2 + b2 * b2);
            double Cbar = (C1 + C2) / 2.0;
            double Cbar7 = Math.Pow(Cbar, 7);
            double G = 0.5 * (1 - Math.Sqrt(Cbar7 / (Cbar7 + Math.Pow(25.0, 7))));
            double a1p = (1 + G) * a1;
            double a2p = (1 + G) * a2;
            double C1p = Math.Sqrt(a1p * a1p + b1 * b1);
            double C2p = Math.Sqrt(a2p * a2p + b2 * b2);
            double h1p = HueDegrees(b1, a1p);
            double h2p = HueDegrees(b2, a2p);

            double dLp = L2 - L1;
            double dCp = C2p - C1p;
            double dhp;
            if (C1p * C2p == 0)
                dhp = 0;
            else if (Math.Abs(h2p - h1p) <= 180)
                dhp = h2p - h1p;
            else if (h2p - h1p > 180)
                dhp = h2p - h1p - 360;
            else
                dhp = h2p - h1p + 360;
            double dHp = 2 * Math.Sqrt(C1p * C2p) * Math.Sin(degreesToRadians(dhp / 2.0));

            double Lbarp = (L1 + L2) / 2.0;
            double Cbarp = (C1p + C2p) / 2.0;
            double hbarp;
            if (C1p * C2p == 0)
                hbarp = h1p + h2p;
            else if (Math.Abs(h1p - h2p) <= 180)
                hbarp = (h1p + h2p) / 2.0;
            else if (h1p + h2p < 360)
                hbarp = (h1p + h2p + 360) / 2.0;
            else
                hbarp = (h1p + h2p - 360) / 2.0;

            double T = 1 - 0.17 * Math.Cos(degreesToRadians(hbarp - 30))
                         + 0.24 * Math.Cos(degreesToRadians(2 * hbarp))
                         + 0.32 * Math.Cos(degreesToRadians(3 * hbarp + 6))
                         - 0.20 * Math.Cos(degreesToRadians(4 * hbarp - 63));
            double dTheta = 30 * Math.Exp(-Math.Pow((hbarp - 275) / 25.0, 2));
            double Cbarp7 = Math.Pow(Cbarp, 7);
            double RC = 2 * Math.Sqrt(Cbarp7 / (Cbarp7 + Math.Pow(25.0, 7)));
            double L50 = (Lbarp - 50) * (Lbarp - 50);
            double SL = 1 + 0.015 * L50 / Math.Sqrt(20 + L50);
            double SC = 1 + 0.045 * Cbarp;
            double SH = 1 + 0.015 * Cbarp * T;
            double RT = -Math.Sin(degreesToRadians(2 * dTheta)) * RC;

            double tL = dLp / SL;
            double tC = dCp / SC;
            double tH = dHp / SH;
            return Math.Sqrt(tL * tL + tC * tC + tH * tH + RT * tC * tH);
        }

        private static double HueDegrees(double b, double a)
        {
            if (a == 0 && b == 0)
                return 0;
            double h = Math.Atan2(b, a) * 180.0 / Math.PI;
            return h < 0 ? h + 360.0 : h;
        }

        #endregion

        #region DICOM grayscale standard display function

        /// <summary>
        /// JND index (DICOM PS3.14) of a luminance in cd/m².
        /// </summary>
        public static double Y_To_JND(double Y)
        {
            double l = Math.Log10(Y);
            double[] c = { 71.498068, 94.593053, 41.912053, 9.8247004, 0.28175407, -1.1878455, -0.18014349, 0.14710899, -0.017046845 };
            double j = 0;
            double p = 1;
            for (int i = 0; i < c.Length; i++)
            {
                j += c[i] * p;
                p *= l;
            }
            return j;
        }

        /// <summary>
        /// Luminance in cd/m² of a JND index (DICOM PS3.14).
        /// </summary>
        public static double JND_To_Y(double jnd)
        {
            double x = Math.Log(jnd);
            double num = -1.3011877 + 8.0242636E-2 * x + 1.3646699E-1 * x * x - 2.5468404E-2 * Math.Pow(x, 3) + 1.3635334E-3 * Math.Pow(x, 4);
            double den = 1 - 2.5840191E-2 * x - 1.0320229E-1 * x * x + 2.8745620E-2 * Math.Pow(x, 3) - 3.1978977E-3 * Math.Pow(x, 4) + 1.2992634E-4 * Math.Pow(x, 5);
            return Math.Pow(10, num / den);
        }

        #endregion

        #region Colour temperature and gamma

        /// <summary>
        /// McCamy's n of a chromaticity, the argument of CCT.
        /// </summary>
        public static double N(double x, double y)
        {
            return (x - 0.3320) / (0.1858 - y);
        }

        /// <summary>
        /// Correlated colour temperature in kelvin from McCamy's n.
        /// </summary>
        public static double CCT(double n)
        {
            return 449.0 * n * n * n + 3525.0 * n * n + 6823.3 * n + 5520.33;
        }

        /// <summary>
        /// Chromaticity of the CIE daylight (D-series) illuminant of a colour temperature, 4000 K to 25000 K.
        /// </summary>
        public static void CCT_DSeries(double cct, out double x, out double y)
        {
            double t = cct;
            if (t <= 7000)
                x = -4.6070e9 / (t * t * t) + 2.9678e6 / (t * t) + 0.09911e3 / t + 0.244063;
            else
                x = -2.0064e9 / (t * t * t) + 1.9018e6 / (t * t) + 0.24748e3 / t + 0.237040;
            y = -3.000 * x * x + 2.870 * x - 0.275;
        }

        /// <summary>
        /// The power that maps a stimulus (0..1) to its relative light (0..1).
        /// </summary>
        public static double GammaAbsolute(double linearLight, double stimulusPercent)
        {
            return Math.Log(linearLight) / Math.Log(stimulusPercent);
        }

        #endregion

        #region Geometry

        public static double degreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Radius and angle in degrees (0..360) of a point.
        /// </summary>
        public static void CartesianToPolar(double x, double y, out double radius, out double theta)
        {
            radius = Math.Sqrt(x * x + y * y);
            theta = Math.Atan2(y, x) * 180.0 / Math.PI;
            if (theta < 0)
                theta += 360.0;
        }

        /// <summary>
        /// Slope and y intercept of the line through two points.
        /// </summary>
        public static void GetSlopeAndYIntercept(double x1, double y1, double x2, double y2, out double slope, out double yIntercept)
        {
            slope = (y2 - y1) / (x2 - x1);
            yIntercept = y1 - slope * x1;
        }

        /// <summary>
        /// Where the line y = slope * x + yIntercept meets the segment (x1, y1)-(x2, y2); false when
        /// they are parallel or the crossing is off the segment.
        /// </summary>
        public static bool FindIntersection(double slope, double yIntercept, double x1, double y1, double x2, double y2, out double x, out double y)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double denom = dy - slope * dx;
            if (denom == 0)
            {
                x = 0;
                y = 0;
                return false;
            }
            double t = (slope * x1 + yIntercept - y1) / denom;
            x = x1 + t * dx;
            y = y1 + t * dy;
            return t >= 0 && t <= 1;
        }

        #endregion

        #region Matrices

        /// <summary>
        /// Inverse of a 3x3 matrix; returns the original matrix and its determinant. A singular
        /// matrix gives an inverse of NaN.
        /// </summary>
        public static Tuple<double[,], double> CreateInverseMatrix(double[,] m, out double[,] inverse)
        {
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                       - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                       + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            inverse = new double[3, 3];
            inverse[0, 0] = (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) / det;
            inverse[0, 1] = (m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2]) / det;
            inverse[0, 2] = (m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1]) / det;
            inverse[1, 0] = (m[1, 2] * m[2, 0] - m[1, 0] * m[2, 2]) / det;
            inverse[1, 1] = (m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0]) / det;
            inverse[1, 2] = (m[0, 2] * m[1, 0] - m[0, 0] * m[1, 2]) / det;
            inverse[2, 0] = (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]) / det;
            inverse[2, 1] = (m[0, 1] * m[2, 0] - m[0, 0] * m[2, 1]) / det;
            inverse[2, 2] = (m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0]) / det;
            return new Tuple<double[,], double>(m, det);
        }

        /// <summary>
        /// Product of a 3x3 matrix and the column (a, b, c).
        /// </summary>
        public static Tuple<double, double, double> MultiplyByMatrix(double[,] m, double a, double b, double c)
        {
            return new Tuple<double, double, double>(
                m[0, 0] * a + m[0, 1] * b + m[0, 2] * c,
                m[1, 0] * a + m[1, 1] * b + m[1, 2] * c,
                m[2, 0] * a + m[2, 1] * b + m[2, 2] * c);
        }

        /// <summary>
        /// Matrix product a * b.
        /// </summary>
        public static double[,] MultiplyMatricies(double[,] a, double[,] b)
        {
            int rows = a.GetLength(0);
            int inner = a.GetLength(1);
            int cols = b.GetLength(1);
            var result = new double[rows, cols];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < inner; k++)
                        sum += a[i, k] * b[k, j];
                    result[i, j] = sum;
                }
            return result;
        }

        /// <summary>
        /// Bradford chromatic adaptation matrix from the white Xw, Yw, Zw to D50 (0.96422, 1, 0.82521).
        /// </summary>
        public static double[,] GetBradfordMatrixToD50(double Xw, double Yw, double Zw)
        {
            double[,] bradford = new double[,]
            {
                { 0.8951, 0.2664, -0.1614 },
                { -0.7502, 1.7135, 0.0367 },
                { 0.0389, -0.0685, 1.0296 },
            };
            CreateInverseMatrix(bradford, out double[,] inverse);
            var source = MultiplyByMatrix(bradford, Xw, Yw, Zw);
            var destination = MultiplyByMatrix(bradford, 0.96422, 1.0, 0.82521);
            double[,] scale = new double[,]
            {
                { destination.Item1 / source.Item1, 0, 0 },
                { 0, destination.Item2 / source.Item2, 0 },
                { 0, 0, destination.Item3 / source.Item3 },
            };
            return MultiplyMatricies(inverse, MultiplyMatricies(scale, bradford));
        }

        /// <summary>
        /// The adaptation matrix applied to an XYZ triple.
        /// </summary>
        public static double[] ApplyAdaptation(double[] xyz, double[,] matrix)
        {
            var result = MultiplyByMatrix(matrix, xyz[0], xyz[1], xyz[2]);
            return new double[] { result.Item1, result.Item2, result.Item3 };
        }

        #endregion

        #region Data series

        /// <summary>
        /// Five-point moving average; the ends average over the points that exist.
        /// </summary>
        public static List<double> SmoothData(List<double> data)
        {
            var result = new List<double>(data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                int from = Math.Max(0, i - 2);
                int to = Math.Min(data.Count - 1, i + 2);
                double sum = 0;
                for (int j = from; j <= to; j++)
                    sum += data[j];
                result.Add(sum / (to - from + 1));
            }
            return result;
        }

        /// <summary>
        /// Central differences (one-sided at the ends).
        /// </summary>
        public static List<double> CalcFirstDerivates(List<double> data)
        {
            var result = new List<double>(data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                if (data.Count < 2)
                    result.Add(0);
                else if (i == 0)
                    result.Add(data[1] - data[0]);
                else if (i == data.Count - 1)
                    result.Add(data[i] - data[i - 1]);
                else
                    result.Add((data[i + 1] - data[i - 1]) / 2.0);
            }
            return result;
        }

        /// <summary>
        /// Indexes where the series changes sign, kept when the mean magnitude over the
        /// pointsBefore points before reaches minThreshold and over the pointsAfter points after
        /// reaches maxThreshold. strongestOnly keeps only the crossing with the largest swing.
        /// </summary>
        public static List<int> FindZeroCrossings(List<double> data, int pointsBefore, int pointsAfter, double minThreshold, double maxThreshold, bool strongestOnly)
        {
            var result = new List<int>();
            int best = -1;
            double bestSwing = double.MinValue;
            for (int i = 1; i < data.Count; i++)
            {
                if (Math.Sign(data[i - 1]) == Math.Sign(data[i]) || data[i - 1] == 0)
                    continue;
                double before = MeanMagnitude(data, i - pointsBefore, i - 1);
                double after = MeanMagnitude(data, i, i + pointsAfter - 1);
                if (before < minThreshold || after < maxThreshold)
                    continue;
                result.Add(i);
                if (before + after > bestSwing)
                {
                    bestSwing = before + after;
                    best = i;
                }
            }
            if (strongestOnly && best >= 0)
                return new List<int> { best };
            return result;
        }

        private static double MeanMagnitude(List<double> data, int from, int to)
        {
            from = Math.Max(0, from);
            to = Math.Min(data.Count - 1, to);
            if (to < from)
                return 0;
            double sum = 0;
            for (int i = from; i <= to; i++)
                sum += Math.Abs(data[i]);
            return sum / (to - from + 1);
        }

        #endregion
    }
}
