// Stands in for the light a real pattern generator puts on a real display in front of the meter:
// a plain display model shared by the stand-in Source (which sets the pattern) and Meter (which reads it),
// with the grayscale LUT, 3D LUT and colour matrix the stand-in Display holds.
using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// The display's grayscale (1D) LUT: per 8-bit level, the drive (percent) of red, green and blue. Levels
        /// between the points are interpolated; without points, or outside them, the drive is the signal itself.
        /// </summary>
        static IDictionary<int, double[]> grayscaleLut = new Dictionary<int, double[]>();

        public static void SetGrayscaleLut(IDictionary<int, double[]> lut)
        {
            lock (sync) { grayscaleLut = lut; }
        }

        /// <summary>The signal (percent) an 8-bit level stands for in the range shown.</summary>
        public static double LevelPercent(int level8Bit)
        {
            lock (sync) { return 100.0 * (isVideo ? (level8Bit - 16.0) / 219.0 : level8Bit / 255.0); }
        }

        static double Drive(double percent, int channel)
        {
            double lowP = 0, lowD = 0, highP = 100, highD = 100;
            foreach (KeyValuePair<int, double[]> point in grayscaleLut)
            {
                double p = 100.0 * (isVideo ? (point.Key - 16.0) / 219.0 : point.Key / 255.0);
                if (p <= percent && p >= lowP) { lowP = p; lowD = point.Value[channel]; }
                if (p >= percent && p <= highP) { highP = p; highD = point.Value[channel]; }
            }
            return highP == lowP ? lowD : lowD + (highD - lowD) * (percent - lowP) / (highP - lowP);
        }

        /// <summary>
        /// The display's 3D LUT: per node (its red, green and blue 8-bit codes, one grid on every axis) the code each
        /// channel shows instead, in percent of the full code range (255 is 100). A code between nodes is blended from
        /// the eight around it; a node not written passes its own code through.
        /// </summary>
        static IDictionary<int, double[]> cubeLut = new Dictionary<int, double[]>();

        public static void SetCubeLut(IDictionary<int, double[]> lut)
        {
            lock (sync) { cubeLut = lut; }
        }

        public static int CubeKey(int r, int g, int b) => (r << 20) | (g << 10) | b;

        public static double[] IdentityNode(int r, int g, int b) => new[] { r * 100.0 / 255, g * 100.0 / 255, b * 100.0 / 255 };

        static double[] CubeCodes(double[] code8Bit)
        {
            int[] grid = cubeLut.Keys.Select(key => key & 1023).Distinct().OrderBy(level => level).ToArray();
            if (grid.Length < 2)
                return code8Bit;
            int[] low = new int[3];
            double[] share = new double[3];
            for (int c = 0; c < 3; c++)
            {
                double level = Math.Min(grid[grid.Length - 1], Math.Max(grid[0], code8Bit[c]));
                int i = Math.Max(0, Math.Min(grid.Length - 2, Array.FindLastIndex(grid, node => node <= level)));
                low[c] = i;
                share[c] = (level - grid[i]) / (grid[i + 1] - grid[i]);
            }
            double[] codes = new double[3];
            for (int corner = 0; corner < 8; corner++)
            {
                int[] at = new int[3];
                double weight = 1;
                for (int c = 0; c < 3; c++)
                {
                    int up = (corner >> c) & 1;
                    at[c] = grid[low[c] + up];
                    weight *= up == 1 ? share[c] : 1 - share[c];
                }
                if (!cubeLut.TryGetValue(CubeKey(at[0], at[1], at[2]), out double[] node))
                    node = IdentityNode(at[0], at[1], at[2]);
                for (int c = 0; c < 3; c++)
                    codes[c] += weight * node[c] * 255 / 100;
            }
            return codes;
        }

        /// <summary>
        /// The display's colour matrix (CMS) in percent: row = the colour shown (red, green, blue), column =
        /// the channel it also drives. The diagonal is unused: a channel always drives itself fully.
        /// </summary>
        static Func<int, int, double> colorMatrix = (color, channel) => 0;

        public static void SetColorMatrix(Func<int, int, double> matrix)
        {
            lock (sync) { colorMatrix = matrix; }
        }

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
                int[] levels = { red, green, blue };
                double[] signal = CubeCodes(levels.Select(level => isVideo ? (double)level / k : level * 255 / max).ToArray())
                    .Select(code => 100 * (isVideo ? (code - 16) / 219 : code / 255)).ToArray();
                double[] shown = new double[3], light = new double[3];
                for (int channel = 0; channel < 3; channel++)
                    shown[channel] = Math.Pow(Math.Min(1, Math.Max(0, Drive(signal[channel], channel) / 100)), Gamma);
                for (int channel = 0; channel < 3; channel++)
                    for (int color = 0; color < 3; color++)
                        light[channel] += shown[color] * (color == channel ? 1 : colorMatrix(color, channel) / 100);
                return light;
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
