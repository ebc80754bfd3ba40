using System;
using System.Collections.Generic;
using System.Linq;
using LorneBex.ConvexHull;

namespace Cal.CalIO
{
    /// <summary>
    /// Natural-neighbour (Sibson) interpolation of DelaunayVertex sets in any dimension. The fixed
    /// points are triangulated once (Delaunay); for each point the simplices whose circumsphere
    /// holds it are the cells it would replace, and the region it takes from each fixed neighbour
    /// q is the hull of the circumcentres of those cells and of the new cells around q. Each
    /// neighbour's value is weighted by its share of the taken region.
    /// </summary>
    public class NaturalNeighborWrapper : IDisposable
    {
        /// <summary>
        /// Fills outputVals of every point from the fixed points. The fixed points are moved by up
        /// to wiggle on each coordinate so grid (co-spherical) points triangulate; progress is told
        /// of each finished point and stops the run when it returns false. A point outside the fixed
        /// points' hull keeps its values.
        /// </summary>
        public void Interpolate(DelaunayVertex[] fixedPoints, ref DelaunayVertex[] points, double wiggle, Func<int, bool> progress)
        {
            if (fixedPoints.Length == 0)
                return;
            var random = new Random(0);
            var sites = fixedPoints.Select(f => f.inputVals.Select(v => v + (random.NextDouble() * 2 - 1) * wiggle).ToArray()).ToList();
            var cells = DelaunayTriangulation<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>.Triangulate(sites)
                .Select(s => new { Vertices = s, Center = Simplex.Circumcenter(s.Select(i => sites[i]).ToArray()) })
                .Where(c => c.Center != null)
                .Select(c => new { c.Vertices, c.Center, Radius2 = Distance2(sites[c.Vertices[0]], c.Center) })
                .ToList();

            // Neighbours across each face (-1 on the hull), so the cells a point replaces are found
            // by walking out from the first one instead of testing every cell.
            long n = sites.Count;
            var adjacent = cells.Select(c => Enumerable.Repeat(-1, c.Vertices.Length).ToArray()).ToList();
            var open = new Dictionary<long, Tuple<int, int>>();
            for (int c = 0; c < cells.Count; c++)
                for (int k = 0; k < cells[c].Vertices.Length; k++)
                {
                    long key = FaceKey(cells[c].Vertices, k, n);
                    if (open.TryGetValue(key, out var other))
                    {
                        adjacent[c][k] = other.Item1;
                        adjacent[other.Item1][other.Item2] = c;
                    }
                    else
                        open[key] = Tuple.Create(c, k);
                }
            var replaced = new int[cells.Count];
            var tested = new int[cells.Count];
            int first = 0;

            for (int i = 0; i < points.Length; i++)
            {
                double[] p = points[i].inputVals;
                int stamp = i + 1;
                var conflict = new List<int>();
                // The last point's first replaced cell is tried first: neighbouring points share cells.
                for (int t = 0; t < cells.Count && conflict.Count == 0; t++)
                {
                    int c = (first + t) % cells.Count;
                    if (Distance2(p, cells[c].Center) < cells[c].Radius2)
                    {
                        first = c;
                        replaced[c] = tested[c] = stamp;
                        conflict.Add(c);
                    }
                }
                for (int j = 0; j < conflict.Count; j++)
                    foreach (int c in adjacent[conflict[j]])
                        if (c >= 0 && tested[c] != stamp)
                        {
                            tested[c] = stamp;
                            if (Distance2(p, cells[c].Center) < cells[c].Radius2)
                            {
                                replaced[c] = stamp;
                                conflict.Add(c);
                            }
                        }
                if (conflict.Count > 0)
                {
                    // Faces whose other side is not replaced bound the hole; each gives a new cell with p.
                    var corners = new Dictionary<int, List<double[]>>();
                    var created = new List<Tuple<int[], double[]>>();
                    foreach (int c in conflict)
                        for (int k = 0; k < cells[c].Vertices.Length; k++)
                        {
                            Corners(corners, cells[c].Vertices[k]).Add(cells[c].Center);
                            if (adjacent[c][k] >= 0 && replaced[adjacent[c][k]] == stamp)
                                continue;
                            var face = cells[c].Vertices.Where((_, j) => j != k).ToArray();
                            var center = Simplex.Circumcenter(face.Select(v => sites[v]).Concat(new[] { p }).ToArray());
                            if (center != null)
                                created.Add(Tuple.Create(face, center));
                        }
                    foreach (var cell in created)
                        foreach (int q in cell.Item1)
                            Corners(corners, q).Add(cell.Item2);

                    Dictionary<int, double> stolen;
                    if (p.Length != 3)
                        stolen = corners.ToDictionary(e => e.Key, e => HullVolume(e.Value));
                    else
                    {
                        // In 3D the region taken from q is bounded by the p|q bisector (the new cells'
                        // corners at q) and by the q|r bisectors of the replaced cells' edges q-r (the
                        // corners of the cells on that edge); its volume is the sum of the pyramids
                        // from p over those faces.
                        var edges = new Dictionary<long, List<double[]>>();
                        foreach (var cell in conflict.Select(c => Tuple.Create(cells[c].Vertices, cells[c].Center)).Concat(created))
                            foreach (int q in cell.Item1)
                                foreach (int r in cell.Item1)
                                    if (q < r)
                                    {
                                        if (!edges.TryGetValue(q * n + r, out var list))
                                            edges[q * n + r] = list = new List<double[]>();
                                        list.Add(cell.Item2);
                                    }
                        var atP = new Dictionary<int, List<double[]>>();
                        foreach (var cell in created)
                            foreach (int q in cell.Item1)
                                Corners(atP, q).Add(cell.Item2);
                        stolen = corners.Keys.ToDictionary(q => q, q => atP.TryGetValue(q, out var faceAtP) ? Pyramid(p, sites[q], p, faceAtP) : 0);
                        // The face on the q|r bisector is the same for q and r, seen from opposite sides.
                        foreach (var edge in edges)
                        {
                            int q = (int)(edge.Key / n), r = (int)(edge.Key % n);
                            double share = Pyramid(p, sites[r], sites[q], edge.Value);
                            stolen[q] += share;
                            stolen[r] -= share;
                        }
                        // A point on or outside the hull has an open region, whose faces above do not
                        // close it: no neighbour gives a negative share, so the blend stays within them.
                        stolen = stolen.ToDictionary(e => e.Key, e => Math.Max(0, e.Value));
                    }
                    double total = stolen.Values.Sum();
                    if (total > 0)
                    {
                        var values = new double[fixedPoints[0].outputVals.Length];
                        foreach (var entry in stolen)
                            for (int k = 0; k < values.Length; k++)
                                values[k] += fixedPoints[entry.Key].outputVals[k] * entry.Value / total;
                        points[i].outputVals = values;
                    }
                }
                if (progress != null && !progress(1))
                    return;
            }
        }

        private static long FaceKey(int[] vertices, int omit, long n)
        {
            long key = 0;
            foreach (int v in vertices.Where((_, j) => j != omit).OrderBy(v => v))
                key = key * n + v;
            return key;
        }

        /// <summary>
        /// Signed volume of the pyramid from apex over the convex polygon of the corners, which lie on
        /// a plane whose outward normal points from "from" to "to".
        /// </summary>
        private static double Pyramid(double[] apex, double[] to, double[] from, List<double[]> points)
        {
            int count = points.Count;
            if (count < 3)
                return 0;
            double[] n = Unit(Subtract(to, from));
            var middle = new double[3];
            foreach (var x in points)
                for (int k = 0; k < 3; k++)
                    middle[k] += x[k] / count;
            double[] far = points[0];
            double farDistance = -1;
            foreach (var x in points)
                if (Distance2(x, middle) > farDistance)
                {
                    far = x;
                    farDistance = Distance2(x, middle);
                }
            double[] u = Unit(Subtract(far, middle));
            if (u == null)
                return 0;
            double[] w = Cross(n, u);
            var angles = new double[count];
            var around = new double[count][];
            for (int i = 0; i < count; i++)
            {
                around[i] = Subtract(points[i], middle);
                angles[i] = Math.Atan2(Dot(around[i], w), Dot(around[i], u));
            }
            Array.Sort(angles, around);
            double area = 0;
            for (int i = 0; i < count; i++)
                area += Dot(Cross(around[i], around[(i + 1) % count]), n);
            return Math.Abs(area) / 2 * Dot(Subtract(points[0], apex), n) / 3;
        }

        private static double[] Subtract(double[] a, double[] b)
        {
            return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        }

        private static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        private static double[] Cross(double[] a, double[] b)
        {
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        private static double[] Unit(double[] a)
        {
            double length = Math.Sqrt(Dot(a, a));
            return length == 0 ? null : new[] { a[0] / length, a[1] / length, a[2] / length };
        }

        private static List<double[]> Corners(Dictionary<int, List<double[]>> corners, int site)
        {
            if (!corners.TryGetValue(site, out var list))
                corners[site] = list = new List<double[]>();
            return list;
        }

        /// <summary>
        /// Volume (area in 2D) of the convex hull of the points: the sum of its Delaunay simplices.
        /// </summary>
        private static double HullVolume(List<double[]> points)
        {
            int d = points[0].Length;
            var distinct = new List<double[]>();
            foreach (var p in points)
                if (!distinct.Any(x => Distance2(x, p) < 1e-18))
                    distinct.Add(p);
            if (distinct.Count <= d)
                return 0;
            double factorial = 1;
            for (int k = 2; k <= d; k++)
                factorial *= k;
            double volume = 0;
            foreach (var s in DelaunayTriangulation<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>.Triangulate(distinct))
            {
                var m = new double[d, d];
                for (int r = 1; r <= d; r++)
                    for (int c = 0; c < d; c++)
                        m[r - 1, c] = distinct[s[r]][c] - distinct[s[0]][c];
                volume += Math.Abs(Determinant(m, d)) / factorial;
            }
            return volume;
        }

        private static double Determinant(double[,] m, int n)
        {
            double det = 1;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                    if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col]))
                        pivot = row;
                if (m[pivot, col] == 0)
                    return 0;
                if (pivot != col)
                {
                    for (int j = 0; j < n; j++)
                    {
                        double t = m[col, j];
                        m[col, j] = m[pivot, j];
                        m[pivot, j] = t;
                    }
                    det = -det;
                }
                det *= m[col, col];
                for (int row = col + 1; row < n; row++)
                {
                    double f = m[row, col] / m[col, col];
                    for (int j = col; j < n; j++)
                        m[row, j] -= f * m[col, j];
                }
            }
            return det;
        }

        private static double Distance2(double[] a, double[] b)
        {
            double sum = 0;
            for (int k = 0; k < a.Length; k++)
                sum += (a[k] - b[k]) * (a[k] - b[k]);
            return sum;
        }

        public void Dispose()
        {
        }
    }
}
