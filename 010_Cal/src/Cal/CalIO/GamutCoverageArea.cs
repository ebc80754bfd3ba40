using System;
using CalAppPlatform;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// How much of a reference gamut triangle the measured gamut covers, in percent, on the xy or
    /// the u'v' chart. The measured gamut is the hexagon red, yellow, green, cyan, blue, magenta.
    /// </summary>
    public static class GamutCoverageArea
    {
        public static double Calc_xy_Coverage(CalGamut reference, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue, MeasureDataPoint cyan, MeasureDataPoint magenta, MeasureDataPoint yellow)
        {
            return Coverage(Triangle(reference), red, green, blue, cyan, magenta, yellow, false);
        }

        public static double Calc_uv_Coverage(CalGamut reference, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue, MeasureDataPoint cyan, MeasureDataPoint magenta, MeasureDataPoint yellow)
        {
            return Coverage(Triangle(reference), red, green, blue, cyan, magenta, yellow, true);
        }

        public static double Calc_xy_Coverage(GamutPrimaryTypes reference, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue, MeasureDataPoint cyan, MeasureDataPoint magenta, MeasureDataPoint yellow)
        {
            return Coverage(Triangle(GamutPrimarySet.GetGamutPrimaries(reference)), red, green, blue, cyan, magenta, yellow, false);
        }

        public static double Calc_uv_Coverage(GamutPrimaryTypes reference, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue, MeasureDataPoint cyan, MeasureDataPoint magenta, MeasureDataPoint yellow)
        {
            return Coverage(Triangle(GamutPrimarySet.GetGamutPrimaries(reference)), red, green, blue, cyan, magenta, yellow, true);
        }

        static PointD[] Triangle(CalGamut gamut)
        {
            return new[] { new PointD(gamut.Red.x, gamut.Red.y), new PointD(gamut.Green.x, gamut.Green.y), new PointD(gamut.Blue.x, gamut.Blue.y) };
        }

        static PointD[] Triangle(GamutPrimarySet set)
        {
            return new[] { new PointD(set.Red_x, set.Red_y), new PointD(set.Green_x, set.Green_y), new PointD(set.Blue_x, set.Blue_y) };
        }

        static double Coverage(PointD[] reference, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue, MeasureDataPoint cyan, MeasureDataPoint magenta, MeasureDataPoint yellow, bool uv)
        {
            var measured = new[] { red, yellow, green, cyan, blue, magenta }.Select(point => new PointD(point.x, point.y));
            Func<PointD, PointD> chart = uv ? (Func<PointD, PointD>)To_uv : (point => point);
            var referenceOnChart = reference.Select(chart).ToList();
            double referenceArea = Math.Abs(Area(referenceOnChart));
            if (referenceArea <= 0)
            {
                return 0;
            }
            var covered = Clip(measured.Select(chart).ToList(), referenceOnChart);
            return Math.Abs(Area(covered)) / referenceArea * 100.0;
        }

        static PointD To_uv(PointD xy)
        {
            double d = -2 * xy.X + 12 * xy.Y + 3;
            return new PointD(4 * xy.X / d, 9 * xy.Y / d);
        }

        static double Area(IList<PointD> polygon)
        {
            double sum = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % polygon.Count];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2.0;
        }

        /// <summary>
        /// The part of the subject polygon inside the convex clip polygon (Sutherland-Hodgman).
        /// </summary>
        static List<PointD> Clip(List<PointD> subject, List<PointD> clip)
        {
            double orientation = Math.Sign(Area(clip));
            var output = subject;
            for (int i = 0; i < clip.Count && output.Count > 0; i++)
            {
                PointD edgeStart = clip[i], edgeEnd = clip[(i + 1) % clip.Count];
                Func<PointD, double> side = p => orientation * ((edgeEnd.X - edgeStart.X) * (p.Y - edgeStart.Y) - (edgeEnd.Y - edgeStart.Y) * (p.X - edgeStart.X));
                var input = output;
                output = new List<PointD>();
                for (int j = 0; j < input.Count; j++)
                {
                    PointD current = input[j], previous = input[(j + input.Count - 1) % input.Count];
                    double sc = side(current), sp = side(previous);
                    if (sc >= 0)
                    {
                        if (sp < 0)
                        {
                            output.Add(Intersect(previous, current, sp, sc));
                        }
                        output.Add(current);
                    }
                    else if (sp >= 0)
                    {
                        output.Add(Intersect(previous, current, sp, sc));
                    }
                }
            }
            return output;
        }

        static PointD Intersect(PointD a, PointD b, double sideA, double sideB)
        {
            double t = sideA / (sideA - sideB);
            return new PointD(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
        }
    }
}
