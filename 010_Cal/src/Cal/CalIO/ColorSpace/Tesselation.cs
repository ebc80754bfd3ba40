using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO.ColorSpace
{
    /// <summary>
    /// Triangulated surface of a gamut volume in D50 Lab, cut into one lightness slice per L* unit
    /// and one hue per degree. For each hue the gamut ring radius at lightness L is
    /// sqrt(sum of C*(l)^2 for l up to L), so the area of each ring matches the volume of its
    /// lightness slice.
    /// </summary>
    public class Tesselation
    {
        private const int LightnessSteps = 100;
        private const int HueSteps = 360;

        private readonly List<RGB_XYZ_LAB[]> faces = new List<RGB_XYZ_LAB[]>();
        // [hue, L] largest chroma of the surface and cumulative ring radius.
        private readonly double[,] chroma = new double[HueSteps, LightnessSteps + 1];
        private readonly double[,] ringRadius = new double[HueSteps, LightnessSteps + 1];

        public Tesselation(GamutVolume volume)
        {
            if (volume == null || volume.Gamut == null || volume.Gamut.Count < 2)
                return;
            BuildFaces(volume.Gamut);
            if (IsEmpty)
                return;
            BuildRings();
        }

        public bool IsEmpty { get { return faces.Count == 0; } }

        /// <summary>
        /// Two triangles per grid square on each of the six faces of the RGB cube.
        /// </summary>
        private void BuildFaces(Dictionary<string, RGB_XYZ_LAB> gamut)
        {
            var levels = gamut.Values.Select(p => p.R).Distinct().OrderBy(v => v).ToList();
            if (levels.Count < 2)
                return;
            int min = levels[0], max = levels[levels.Count - 1];
            foreach (int fixedLevel in new[] { min, max })
            {
                for (int channel = 0; channel < 3; channel++)
                {
                    for (int i = 0; i < levels.Count - 1; i++)
                    {
                        for (int j = 0; j < levels.Count - 1; j++)
                        {
                            var p00 = Point(gamut, channel, fixedLevel, levels[i], levels[j]);
                            var p10 = Point(gamut, channel, fixedLevel, levels[i + 1], levels[j]);
                            var p01 = Point(gamut, channel, fixedLevel, levels[i], levels[j + 1]);
                            var p11 = Point(gamut, channel, fixedLevel, levels[i + 1], levels[j + 1]);
                            if (p00 == null || p10 == null || p01 == null || p11 == null)
                                continue;
                            faces.Add(new[] { p00, p10, p11 });
                            faces.Add(new[] { p00, p11, p01 });
                        }
                    }
                }
            }
        }

        private static RGB_XYZ_LAB Point(Dictionary<string, RGB_XYZ_LAB> gamut, int channel, int fixedLevel, int u, int v)
        {
            string key = channel == 0 ? RGB_XYZ_LAB.GetRGBKey(fixedLevel, u, v)
                : channel == 1 ? RGB_XYZ_LAB.GetRGBKey(u, fixedLevel, v)
                : RGB_XYZ_LAB.GetRGBKey(u, v, fixedLevel);
            RGB_XYZ_LAB point;
            return gamut.TryGetValue(key, out point) ? point : null;
        }

        private void BuildRings()
        {
            for (int l = 0; l <= LightnessSteps; l++)
            {
                var segments = SliceAt(l);
                for (int h = 0; h < HueSteps; h++)
                {
                    double angle = h * Math.PI / 180.0;
                    chroma[h, l] = FarthestHit(segments, Math.Cos(angle), Math.Sin(angle));
                }
            }
            for (int h = 0; h < HueSteps; h++)
            {
                double sum = 0;
                for (int l = 0; l <= LightnessSteps; l++)
                {
                    if (l > 0)
                        sum += chroma[h, l] * chroma[h, l];
                    ringRadius[h, l] = Math.Sqrt(sum);
                }
            }
        }

        /// <summary>
        /// The (a, b) segments where the surface crosses the plane of lightness L.
        /// </summary>
        private List<double[]> SliceAt(double L)
        {
            var segments = new List<double[]>();
            foreach (var face in faces)
            {
                var hits = new List<double[]>();
                for (int e = 0; e < 3; e++)
                {
                    var p = face[e];
                    var q = face[(e + 1) % 3];
                    if ((p.L - L) * (q.L - L) > 0 || p.L == q.L)
                        continue;
                    double t = (L - p.L) / (q.L - p.L);
                    hits.Add(new[] { p.a + t * (q.a - p.a), p.b + t * (q.b - p.b) });
                }
                if (hits.Count >= 2)
                    segments.Add(new[] { hits[0][0], hits[0][1], hits[1][0], hits[1][1] });
            }
            return segments;
        }

        /// <summary>
        /// Distance along the ray from the neutral axis in direction (dx, dy) to the farthest
        /// slice segment it crosses; 0 when it crosses none.
        /// </summary>
        private static double FarthestHit(List<double[]> segments, double dx, double dy)
        {
            double best = 0;
            foreach (var s in segments)
            {
                double ex = s[2] - s[0], ey = s[3] - s[1];
                double denom = dx * ey - dy * ex;
                if (Math.Abs(denom) < 1e-12)
                    continue;
                double t = (s[0] * ey - s[1] * ex) / denom;
                double u = (s[0] * dy - s[1] * dx) / denom;
                if (t >= 0 && u >= 0 && u <= 1 && t > best)
                    best = t;
            }
            return best;
        }

        /// <summary>
        /// For a point of the ring plot, the lightness whose ring passes through it and the Lab
        /// colour of the surface there. faceId is the hue index hit, or -1 when the point lies
        /// outside the outer ring; TminorValue is the lightness found.
        /// </summary>
        public void GetGamutRingLvalueWithInterpolation(double radius, double theta, out double L, out double a, out double b, out int faceId, out double TminorValue, bool isKillOverMode)
        {
            L = a = b = TminorValue = 0;
            faceId = -1;
            if (IsEmpty)
                return;
            int h = HueIndex(theta);
            if (radius > ringRadius[h, LightnessSteps])
                return;
            int l = 1;
            while (l < LightnessSteps && ringRadius[h, l] < radius)
                l++;
            double r0 = ringRadius[h, l - 1], r1 = ringRadius[h, l];
            double t = r1 > r0 ? (radius - r0) / (r1 - r0) : 1;
            L = (l - 1) + t;
            double c = chroma[h, l - 1] + t * (chroma[h, l] - chroma[h, l - 1]);
            double angle = theta * Math.PI / 180.0;
            a = c * Math.Cos(angle);
            b = c * Math.Sin(angle);
            faceId = h;
            TminorValue = L;
        }

        /// <summary>
        /// Whether the point at this hue lies within this gamut's ring for the lightness
        /// (Tminor) another gamut found there.
        /// </summary>
        public bool IsInterior(double radius, double theta, int faceId, double Tminor)
        {
            if (IsEmpty || faceId < 0)
                return false;
            int h = HueIndex(theta);
            double L = Math.Max(0, Math.Min(LightnessSteps, Tminor));
            int l = (int)Math.Floor(L);
            if (l >= LightnessSteps)
                return radius <= ringRadius[h, LightnessSteps];
            double limit = ringRadius[h, l] + (L - l) * (ringRadius[h, l + 1] - ringRadius[h, l]);
            return radius <= limit;
        }

        private static int HueIndex(double theta)
        {
            int h = (int)Math.Round(theta) % HueSteps;
            return h < 0 ? h + HueSteps : h;
        }
    }
}
