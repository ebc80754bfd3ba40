using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// Delaunay triangulation in any dimension by Bowyer-Watson insertion: each point removes the
    /// cells whose circumsphere holds it and fills the hole with cells to the hole's faces.
    /// </summary>
    public class DelaunayTriangulation<TVertex, TCell> : ITriangulation<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>, new()
    {
        public IEnumerable<TCell> Cells { get; private set; }

        private DelaunayTriangulation()
        {
        }

        public static DelaunayTriangulation<TVertex, TCell> Create(IEnumerable<TVertex> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var vertices = data.ToList();
            var simplices = Triangulate(vertices.Select(v => v.Position).ToList());

            var cells = simplices.Select(s => new TCell() { Vertices = s.Select(i => vertices[i]).ToArray() }).ToList();
            Link(simplices, cells);
            return new DelaunayTriangulation<TVertex, TCell>() { Cells = cells };
        }

        /// <summary>
        /// Fills each cell's Adjacency from the faces the cells share.
        /// </summary>
        internal static void Link(List<int[]> simplices, List<TCell> cells)
        {
            var faces = new Dictionary<string, Tuple<int, int>>();
            for (int c = 0; c < simplices.Count; c++)
            {
                cells[c].Adjacency = new TCell[simplices[c].Length];
                for (int i = 0; i < simplices[c].Length; i++)
                {
                    string key = FaceKey(simplices[c], i);
                    if (faces.TryGetValue(key, out var other))
                    {
                        cells[c].Adjacency[i] = cells[other.Item1];
                        cells[other.Item1].Adjacency[other.Item2] = cells[c];
                    }
                    else
                    {
                        faces.Add(key, Tuple.Create(c, i));
                    }
                }
            }
        }

        private static string FaceKey(int[] simplex, int omit)
        {
            return string.Join(",", simplex.Where((_, j) => j != omit).OrderBy(v => v));
        }

        private class Cell
        {
            public int[] Vertices;
            public double[] Center;
            public double Radius2;
        }

        /// <summary>
        /// Vertex index sets of the Delaunay simplices of the points.
        /// </summary>
        internal static List<int[]> Triangulate(List<double[]> points)
        {
            var result = new List<int[]>();
            if (points.Count == 0)
                return result;
            int d = points[0].Length;
            if (points.Count < d + 1)
                return result;

            // A simplex far larger than the points' bounding box holds them all at the start.
            var min = new double[d];
            var max = new double[d];
            for (int i = 0; i < d; i++)
            {
                min[i] = points.Min(p => p[i]);
                max[i] = points.Max(p => p[i]);
            }
            double size = 0;
            for (int i = 0; i < d; i++)
                size = Math.Max(size, max[i] - min[i]);
            if (size == 0)
                size = 1;
            double r = size * 1000;
            var all = new List<double[]>(points);
            int n = points.Count;
            var corner = new double[d];
            for (int i = 0; i < d; i++)
                corner[i] = (min[i] + max[i]) / 2 - r;
            all.Add(corner);
            for (int k = 0; k < d; k++)
            {
                var p = (double[])corner.Clone();
                p[k] += r * (2 * d + 1);
                all.Add(p);
            }

            var cells = new List<Cell>();
            var first = MakeCell(all, Enumerable.Range(n, d + 1).ToArray());
            cells.Add(first);

            for (int pi = 0; pi < n; pi++)
            {
                double[] p = all[pi];
                var bad = new List<Cell>();
                var keep = new List<Cell>(cells.Count);
                foreach (var c in cells)
                {
                    if (Distance2(p, c.Center) < c.Radius2)
                        bad.Add(c);
                    else
                        keep.Add(c);
                }

                // The hole's faces are the faces of exactly one removed cell; a face is keyed by its
                // sorted vertex indexes as digits of base all.Count.
                var faceCount = new Dictionary<long, int[]>();
                var seen = new Dictionary<long, int>();
                foreach (var c in bad)
                {
                    for (int i = 0; i <= d; i++)
                    {
                        var face = new int[d];
                        for (int j = 0, f = 0; j <= d; j++)
                            if (j != i)
                                face[f++] = c.Vertices[j];
                        Array.Sort(face);
                        long key = 0;
                        foreach (int v in face)
                            key = key * all.Count + v;
                        seen.TryGetValue(key, out int count);
                        seen[key] = count + 1;
                        faceCount[key] = face;
                    }
                }
                foreach (var entry in seen)
                {
                    if (entry.Value != 1)
                        continue;
                    var vertices = faceCount[entry.Key].Concat(new[] { pi }).ToArray();
                    var cell = MakeCell(all, vertices);
                    if (cell != null)
                        keep.Add(cell);
                }
                cells = keep;
            }

            foreach (var c in cells)
            {
                if (c.Vertices.All(v => v < n))
                    result.Add(c.Vertices);
            }
            return result;
        }

        private static Cell MakeCell(List<double[]> all, int[] vertices)
        {
            var positions = vertices.Select(v => all[v]).ToArray();
            var center = Simplex.Circumcenter(positions);
            if (center == null)
                return null;
            return new Cell() { Vertices = vertices, Center = center, Radius2 = Distance2(positions[0], center) };
        }

        private static double Distance2(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += (a[i] - b[i]) * (a[i] - b[i]);
            return sum;
        }
    }
}
