using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;
using System.Windows;
using System.Windows.Media.Converters;

namespace Cal.CalIO
{
    public struct GamutTriangle
    {
        public PointD Red;
        public PointD Green;
        public PointD Blue;
        public GamutTriangle(PointD red, PointD green, PointD blue)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }
        public GamutTriangle(SingleColorTarget red, SingleColorTarget green, SingleColorTarget blue)
        {
            this.Red = new PointD(red.x, red.y);
            this.Green = new PointD(green.x, green.y);
            this.Blue = new PointD(blue.x, blue.y);
        }
        public GamutTriangle(CalGamut gamut)
        {
            this.Red = new PointD(gamut.Red.x, gamut.Red.y);
            this.Green = new PointD(gamut.Green.x, gamut.Green.y);
            this.Blue = new PointD(gamut.Blue.x, gamut.Blue.y);
        }
        public static bool operator ==(GamutTriangle lhObj, GamutTriangle rhObj)
        {
            // A struct cast to object is never null, so this branch never runs and comparison
            // always falls through to the vertex checks.
            if (((object)lhObj == null) || ((object)rhObj == null))
            {
                return (((object)lhObj) == ((object)rhObj));
            }
            else
            {
                if(lhObj.Red == rhObj.Red && lhObj.Green == rhObj.Green && lhObj.Blue == rhObj.Blue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public static bool operator !=(GamutTriangle lhObj, GamutTriangle rhObj)
        {
            return !(lhObj == rhObj);
        }
        public override bool Equals(object obj)
        {
            return (obj is GamutTriangle && (GamutTriangle)obj == this);
        }
        public override int GetHashCode()
        {
            // XOR of the three vertex hashes ignores order, so triangles with swapped vertices
            // hash alike.
            return this.Red.GetHashCode() ^ this.Green.GetHashCode() ^ this.Blue.GetHashCode();
        }

        double sign(PointD p1, PointD p2, PointD p3)
        {
            // Twice the signed area of p1, p2, p3; its sign says which side of the line p2-p3 the
            // point p1 lies on.
            return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
        }

        bool PointInTriangle(PointD pt, PointD v1, PointD v2, PointD v3)
        {
            //If None of the points are equal (Triangle is not a line), find out if the target is inside the triangle
            if (!(v1.X == v2.X && v1.Y == v2.Y) && 
                !(v3.X == v2.X && v3.Y == v2.Y) && 
                !(v3.X == v1.X && v3.Y == v1.Y))
            {
                bool b1, b2, b3;

                b1 = sign(pt, v1, v2) < 0.0f;
                b2 = sign(pt, v2, v3) < 0.0f;
                b3 = sign(pt, v3, v1) < 0.0f;

                // Inside when all three edge tests agree in sign, whatever the winding. A point
                // exactly on an edge gives 0, which is not below zero, so the result there depends
                // on the other two tests.
                return ((b1 == b2) && (b2 == b3));
            }
            else
            {
                return false;
            }
        }
        public bool VerifyContainsWhite(PointD white)
        {
            return PointInTriangle(white, Red, Green, Blue);
        }
    }

    /// <summary>
    /// How much of a reference gamut triangle the measured primaries and secondaries cover, in
    /// percent of the reference area, in CIE xy or u'v'. The measured gamut is the convex hull of
    /// the six measured points.
    /// </summary>
    public static class GamutCoverageArea
    {
        public static double Calc_xy_Coverage(GamutPrimaryTypes reference, params MeasureDataPoint[] measured)
        {
            return Coverage(PrimariesTriangle(GamutPrimarySet.GetGamutPrimaries(reference)), measured.Select(p => new PointD(p.x, p.y)));
        }

        public static double Calc_xy_Coverage(CalGamut reference, params MeasureDataPoint[] measured)
        {
            return Coverage(GamutTriangle(reference), measured.Select(p => new PointD(p.x, p.y)));
        }

        public static double Calc_uv_Coverage(GamutPrimaryTypes reference, params MeasureDataPoint[] measured)
        {
            return Coverage(PrimariesTriangle(GamutPrimarySet.GetGamutPrimaries(reference)).Select(ToUV), measured.Select(p => ToUV(new PointD(p.x, p.y))));
        }

        public static double Calc_uv_Coverage(CalGamut reference, params MeasureDataPoint[] measured)
        {
            return Coverage(GamutTriangle(reference).Select(ToUV), measured.Select(p => ToUV(new PointD(p.x, p.y))));
        }

        private static PointD[] PrimariesTriangle(GamutPrimarySet primaries)
        {
            return new[] { new PointD(primaries.Red_x, primaries.Red_y), new PointD(primaries.Green_x, primaries.Green_y), new PointD(primaries.Blue_x, primaries.Blue_y) };
        }

        private static PointD[] GamutTriangle(CalGamut gamut)
        {
            return new[] { new PointD(gamut.Red.x, gamut.Red.y), new PointD(gamut.Green.x, gamut.Green.y), new PointD(gamut.Blue.x, gamut.Blue.y) };
        }

        private static PointD ToUV(PointD xy)
        {
            double d = -2 * xy.X + 12 * xy.Y + 3;
            return new PointD(4 * xy.X / d, 9 * xy.Y / d);
        }

        private static double Coverage(IEnumerable<PointD> reference, IEnumerable<PointD> measured)
        {
            var clip = Hull(reference.ToList());
            var covered = Hull(measured.ToList());
            double referenceArea = Area(clip);
            if (referenceArea == 0)
                return 0;
            // Sutherland-Hodgman: the measured hull cut by each edge of the (convex) reference.
            for (int i = 0; i < clip.Count && covered.Count > 0; i++)
            {
                PointD a = clip[i];
                PointD b = clip[(i + 1) % clip.Count];
                var input = covered;
                covered = new List<PointD>();
                for (int j = 0; j < input.Count; j++)
                {
                    PointD p = input[j];
                    PointD q = input[(j + 1) % input.Count];
                    bool pIn = Cross(a, b, p) >= 0;
                    bool qIn = Cross(a, b, q) >= 0;
                    if (pIn)
                        covered.Add(p);
                    if (pIn != qIn)
                        covered.Add(Formulas.GetLineIntersect(a, b, p, q));
                }
            }
            return Area(covered) / referenceArea * 100.0;
        }

        /// <summary>
        /// Convex hull, counter-clockwise (monotone chain).
        /// </summary>
        private static List<PointD> Hull(List<PointD> points)
        {
            var sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
                return sorted;
            var hull = new List<PointD>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            return hull;
        }

        private static double Cross(PointD o, PointD a, PointD b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        private static double Area(List<PointD> polygon)
        {
            double sum = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                PointD p = polygon[i];
                PointD q = polygon[(i + 1) % polygon.Count];
                sum += p.X * q.Y - q.X * p.Y;
            }
            return Math.Abs(sum) / 2.0;
        }
    }
}
