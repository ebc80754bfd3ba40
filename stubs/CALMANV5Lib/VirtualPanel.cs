// Stands in for the light a real pattern generator puts on a real display in front of the meter:
// a plain display model shared by the stand-in Source (which sets the pattern) and Meter (which reads it).
using System;

namespace CALMANV5Lib
{
    public static class VirtualPanel
    {
        public const double Gamma = 2.2;
        public const double PeakLuminance = 100.0;

        /// <summary>Rec.709 primaries with a D65 white: linear RGB to XYZ for a white of Y = 1.</summary>
        static readonly double[,] RGB_To_XYZ =
        {
            { 0.4124, 0.3576, 0.1805 },
            { 0.2126, 0.7152, 0.0722 },
            { 0.0193, 0.1192, 0.9505 },
        };

        /// <summary>
        /// Peak wavelength and width (nm) of the red, green and blue primaries' spectra, and the CIE 1931
        /// luminous efficiency (y-bar) at the peak.
        /// </summary>
        static readonly double[,] PrimarySpectra = { { 610, 15, 0.503 }, { 545, 20, 0.9803 }, { 450, 12, 0.038 } };

        static readonly object sync = new object();
        static int red, green, blue;
        static bool isTenBit, isVideo;

        public static void ShowRGB(int r, int g, int b, bool tenBit)
        {
            lock (sync) { red = r; green = g; blue = b; isTenBit = tenBit; }
        }

        public static void SetVideoRange(bool video)
        {
            lock (sync) { isVideo = video; }
        }

        /// <summary>The linear light of each channel (0..1) for the pattern shown.</summary>
        public static double[] LinearRGB()
        {
            lock (sync)
            {
                int k = isTenBit ? 4 : 1;
                double max = isTenBit ? 1023 : 255;
                Func<int, double> toLinear = level =>
                {
                    double v = isVideo ? (level - 16.0 * k) / (219.0 * k) : level / max;
                    return Math.Pow(Math.Min(1, Math.Max(0, v)), Gamma);
                };
                return new[] { toLinear(red), toLinear(green), toLinear(blue) };
            }
        }

        /// <summary>The XYZ (cd/m²) the panel gives for the pattern shown.</summary>
        public static double[] XYZ()
        {
            double[] rgb = LinearRGB();
            double[] xyz = new double[3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    xyz[i] += PeakLuminance * RGB_To_XYZ[i, j] * rgb[j];
            return xyz;
        }

        /// <summary>
        /// The spectral radiance (W/sr/m²/nm) at a wavelength: each primary's spectrum, a bell of unit area
        /// around its peak, scaled by that channel's light and its share of the white's luminance (so that
        /// 683 · y-bar at the peak gives that luminance back, roughly).
        /// </summary>
        public static double Spectrum(double nm)
        {
            double[] rgb = LinearRGB();
            double sum = 0;
            for (int c = 0; c < 3; c++)
            {
                double d = (nm - PrimarySpectra[c, 0]) / PrimarySpectra[c, 1];
                double bell = Math.Exp(-0.5 * d * d) / (PrimarySpectra[c, 1] * Math.Sqrt(2 * Math.PI));
                sum += rgb[c] * RGB_To_XYZ[1, c] * PeakLuminance / (683.0 * PrimarySpectra[c, 2]) * bell;
            }
            return sum;
        }
    }
}
