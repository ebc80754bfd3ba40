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

            var mesh = new Mesh(all, n, d);
            mesh.Add(Enumerable.Range(n, d + 1).ToArray(), 0);
            for (int pi = 0; pi < n; pi++)
                mesh.Insert(pi);

            for (int c = 0; c < mesh.Count; c++)
            {
                if (!mesh.Alive[c])
                    continue;
                var vertices = new int[d + 1];
                Array.Copy(mesh.Vertices, c * (d + 1), vertices, 0, d + 1);
                if (vertices.All(v => v < n))
                    result.Add(vertices);
            }
            return result;
        }

        /// <summary>
        /// The cells of a Bowyer-Watson insertion with their circumspheres and their neighbours
        /// across each face (opposite each vertex; -1 where no cell is). A point removes the cells
        /// whose circumsphere holds it, found by walking to one of them and spreading over their
        /// neighbours, and fills the hole with a cell to each of its faces.
        /// </summary>
        private class Mesh
        {
            private readonly List<double[]> all;
            private readonly int points;
            private readonly int d;
            private readonly int size;
            public int[] Vertices = new int[0];
            public bool[] Alive = new bool[0];
            public int Count;
            private int[] adjacent = new int[0];
            private double[] centers = new double[0];
            private double[] radii2 = new double[0];
            private int[] tested = new int[0];
            private int[] replaced = new int[0];
            private int stamp;
            private int last;
            private readonly Stack<int> free = new Stack<int>();
            private readonly List<int> conflict = new List<int>();
            private int[] holeFaces = new int[64];
            private readonly List<long> holeOutside = new List<long>();
            private readonly Dictionary<long, long> ridges = new Dictionary<long, long>();
            private readonly Random random = new Random(0);
            private readonly double[,] matrix;
            private readonly double[][] positions;

            public Mesh(List<double[]> all, int points, int d)
            {
                this.all = all;
                this.points = points;
                this.d = d;
                size = d + 1;
                matrix = new double[d, d];
                positions = new double[size][];
            }

            /// <summary>
            /// Adds the cell of the vertices unless they have no circumsphere; its index or -1.
            /// </summary>
            public int Add(int[] vertices, int offset)
            {
                for (int i = 0; i < size; i++)
                    positions[i] = all[vertices[offset + i]];
                var center = Simplex.Circumcenter(positions);
                if (center == null)
                    return -1;
                int c;
                if (free.Count > 0)
                    c = free.Pop();
                else
                {
                    c = Count++;
                    if (Count > Alive.Length)
                    {
                        int capacity = Math.Max(64, Alive.Length * 2);
                        Array.Resize(ref Vertices, capacity * size);
                        Array.Resize(ref adjacent, capacity * size);
                        Array.Resize(ref centers, capacity * d);
                        Array.Resize(ref radii2, capacity);
                        Array.Resize(ref Alive, capacity);
                        Array.Resize(ref tested, capacity);
                        Array.Resize(ref replaced, capacity);
                    }
                }
                Array.Copy(vertices, offset, Vertices, c * size, size);
                Array.Copy(center, 0, centers, c * d, d);
                for (int i = 0; i < size; i++)
                    adjacent[c * size + i] = -1;
                radii2[c] = Simplex.Distance2(positions[0], center);
                Alive[c] = true;
                tested[c] = replaced[c] = 0;
                last = c;
                return c;
            }

            private bool Holds(int c, double[] p)
            {
                double sum = 0;
                for (int i = 0; i < d; i++)
                {
                    double t = p[i] - centers[c * d + i];
                    sum += t * t;
                }
                return sum < radii2[c];
            }

            public void Insert(int pi)
            {
                double[] p = all[pi];
                int first = Locate(p);
                if (first < 0)
                    return;
                stamp++;
                conflict.Clear();
                conflict.Add(first);
                tested[first] = replaced[first] = stamp;
                bool gap = false;
                for (int j = 0; j < conflict.Count; j++)
                {
                    int c = conflict[j];
                    for (int i = 0; i < size; i++)
                    {
                        int other = adjacent[c * size + i];
                        if (other < 0)
                        {
                            gap |= Inner(c, i);
                            continue;
                        }
                        if (tested[other] == stamp)
                            continue;
                        tested[other] = stamp;
                        if (Holds(other, p))
                        {
                            replaced[other] = stamp;
                            conflict.Add(other);
                        }
                    }
                }
                // Past a gap (where a flat cell was left out) the walk cannot see: every cell is
                // tested.
                if (gap)
                {
                    stamp++;
                    conflict.Clear();
                    for (int c = 0; c < Count; c++)
                        if (Alive[c] && Holds(c, p))
                        {
                            replaced[c] = stamp;
                            conflict.Add(c);
                        }
                }

                // The hole's faces are the faces of the removed cells whose other side stays; each
                // keeps its sorted vertices and the cell (with its face slot) outside it.
                int faces = 0;
                holeOutside.Clear();
                foreach (int c in conflict)
                {
                    for (int i = 0; i < size; i++)
                    {
                        int other = adjacent[c * size + i];
                        if (other >= 0 && replaced[other] == stamp)
                            continue;
                        if (holeFaces.Length < (faces + 1) * size)
                            Array.Resize(ref holeFaces, holeFaces.Length * 2);
                        int start = faces++ * size;
                        int f = start;
                        for (int j = 0; j < size; j++)
                        {
                            if (j == i)
                                continue;
                            // Kept sorted as it is filled.
                            int v = Vertices[c * size + j];
                            int at = f++;
                            for (; at > start && holeFaces[at - 1] > v; at--)
                                holeFaces[at] = holeFaces[at - 1];
                            holeFaces[at] = v;
                        }
                        holeFaces[start + d] = pi;
                        long slot = -1;
                        if (other >= 0)
                            for (int k = 0; k < size; k++)
                                if (adjacent[other * size + k] == c)
                                    slot = (long)other * size + k;
                        holeOutside.Add(slot);
                    }
                }
                foreach (int c in conflict)
                {
                    Alive[c] = false;
                    free.Push(c);
                }

                // New cells are linked to the cell outside their face and to each other across
                // the ridges they share (their faces through the new point).
                ridges.Clear();
                long n = all.Count;
                for (int h = 0; h < faces; h++)
                {
                    int c = Add(holeFaces, h * size);
                    long slot = holeOutside[h];
                    if (slot >= 0)
                        adjacent[slot] = c;
                    if (c < 0)
                        continue;
                    if (slot >= 0)
                        adjacent[c * size + d] = (int)(slot / size);
                    for (int omit = 0; omit < d; omit++)
                    {
                        long key = 0;
                        for (int j = 0; j < d; j++)
                            if (j != omit)
                                key = key * n + holeFaces[h * size + j];
                        if (ridges.TryGetValue(key, out long match))
                        {
                            adjacent[match] = c;
                            adjacent[c * size + omit] = (int)(match / size);
                            ridges.Remove(key);
                        }
                        else
                        {
                            ridges[key] = (long)c * size + omit;
                        }
                    }
                }
            }

            /// <summary>
            /// Whether the cell's face opposite vertex i has a point on it, so is not a face of the
            /// outer simplex.
            /// </summary>
            private bool Inner(int c, int i)
            {
                for (int j = 0; j < size; j++)
                    if (j != i && Vertices[c * size + j] < points)
                        return true;
                return false;
            }

            /// <summary>
            /// A cell whose circumsphere holds p: walks from the last new cell over the faces p
            /// lies beyond; where the walk stops short, every cell is tested. -1 when none holds p.
            /// </summary>
            private int Locate(double[] p)
            {
                int c = last;
                if (c >= 0 && c < Count && Alive[c])
                {
                    for (int steps = 0; steps < Count; steps++)
                    {
                        if (Holds(c, p))
                            return c;
                        int next = -1;
                        int start = random.Next(size);
                        for (int t = 0; t < size && next < 0; t++)
                        {
                            int i = (start + t) % size;
                            if (Beyond(c, i, p))
                                next = adjacent[c * size + i];
                        }
                        if (next < 0)
                            break;
                        c = next;
                    }
                }
                for (c = 0; c < Count; c++)
                    if (Alive[c] && Holds(c, p))
                        return c;
                return -1;
            }

            /// <summary>
            /// Whether p lies strictly on the other side of the cell's face opposite vertex i.
            /// </summary>
            private bool Beyond(int c, int i, double[] p)
            {
                int o = Vertices[c * size + (i == 0 ? 1 : 0)];
                double[] origin = all[o];
                double sideP = Side(c, i, o, origin, p);
                double sideV = Side(c, i, o, origin, all[Vertices[c * size + i]]);
                return sideP * sideV < 0;
            }

            private double Side(int c, int i, int o, double[] origin, double[] x)
            {
                int row = 0;
                for (int j = 0; j < size; j++)
                {
                    int v = Vertices[c * size + j];
                    if (j == i || v == o)
                        continue;
                    for (int k = 0; k < d; k++)
                        matrix[row, k] = all[v][k] - origin[k];
                    row++;
                }
                for (int k = 0; k < d; k++)
                    matrix[row, k] = x[k] - origin[k];
                return Simplex.Determinant(matrix, d);
            }
        }

    }
}
