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

            for (int i = 0; i < points.Length; i++)
            {
                double[] p = points[i].inputVals;
                var conflict = cells.Where(c => Distance2(p, c.Center) < c.Radius2).ToList();
                if (conflict.Count > 0)
                {
                    // Faces of exactly one replaced cell bound the hole; each gives a new cell with p.
                    var faces = new Dictionary<string, int[]>();
                    var count = new Dictionary<string, int>();
                    foreach (var c in conflict)
                        for (int k = 0; k < c.Vertices.Length; k++)
                        {
                            var face = c.Vertices.Where((_, j) => j != k).OrderBy(v => v).ToArray();
                            string key = string.Join(",", face);
                            count.TryGetValue(key, out int n);
                            count[key] = n + 1;
                            faces[key] = face;
                        }

                    var corners = new Dictionary<int, List<double[]>>();
                    foreach (var c in conflict)
                        foreach (int q in c.Vertices)
                            Corners(corners, q).Add(c.Center);
                    foreach (var entry in count.Where(e => e.Value == 1))
                    {
                        var face = faces[entry.Key];
                        var center = Simplex.Circumcenter(face.Select(v => sites[v]).Concat(new[] { p }).ToArray());
                        if (center == null)
                            continue;
                        foreach (int q in face)
                            Corners(corners, q).Add(center);
                    }

                    var stolen = corners.ToDictionary(e => e.Key, e => HullVolume(e.Value));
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
