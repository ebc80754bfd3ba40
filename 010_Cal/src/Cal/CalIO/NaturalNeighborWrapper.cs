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
        /// of the finished points (a block at a time; the blocks run in parallel) and stops the run
        /// when it returns false. A point outside the fixed points' hull keeps its values.
        /// </summary>
        public void Interpolate(DelaunayVertex[] fixedPoints, ref DelaunayVertex[] points, double wiggle, Func<int, bool> progress)
        {
            if (fixedPoints.Length == 0)
                return;
            var random = new Random(0);
            var sites = fixedPoints.Select(f => f.inputVals.Select(v => v + (random.NextDouble() * 2 - 1) * wiggle).ToArray()).ToList();
            var mesh = new Mesh(sites, DelaunayTriangulation<DefaultVertex, DefaultTriangulationCell<DefaultVertex>>.Triangulate(sites));

            // Blocks of neighbouring points run in parallel, each walking from the first cell, so
            // the result does not depend on the threads.
            var targets = points;
            int blocks = (targets.Length + Block - 1) / Block;
            bool stopped = false;
            System.Threading.Tasks.Parallel.For(0, blocks, () => new Query(mesh), (b, state, query) =>
            {
                if (stopped)
                {
                    state.Stop();
                    return query;
                }
                query.Last = 0;
                int end = Math.Min(targets.Length, (b + 1) * Block);
                for (int i = b * Block; i < end; i++)
                {
                    var values = query.Interpolate(targets[i].inputVals, fixedPoints);
                    if (values != null)
                        targets[i].outputVals = values;
                }
                if (progress != null && !progress(end - b * Block))
                {
                    stopped = true;
                    state.Stop();
                }
                return query;
            }, query => { });
        }

        private const int Block = 64;

        /// <summary>
        /// The Delaunay cells of the fixed points with their circumspheres and their neighbours
        /// across each face (opposite each vertex; -1 on the hull).
        /// </summary>
        private class Mesh
        {
            public readonly List<double[]> Sites;
            public readonly int Dimension;
            public readonly int Count;
            public readonly int[] Vertices;
            public readonly double[][] Centers;
            public readonly double[] Radii2;
            public readonly int[] Adjacent;

            public Mesh(List<double[]> sites, List<int[]> simplices)
            {
                Sites = sites;
                Dimension = sites[0].Length;
                int size = Dimension + 1;
                var cells = simplices.Select(s => new { Vertices = s, Center = Simplex.Circumcenter(s.Select(i => sites[i]).ToArray()) })
                    .Where(c => c.Center != null)
                    .ToList();
                Count = cells.Count;
                Vertices = new int[Count * size];
                Centers = new double[Count][];
                Radii2 = new double[Count];
                Adjacent = new int[Count * size];
                for (int c = 0; c < Count; c++)
                {
                    Array.Copy(cells[c].Vertices, 0, Vertices, c * size, size);
                    Centers[c] = cells[c].Center;
                    Radii2[c] = Simplex.Distance2(sites[cells[c].Vertices[0]], cells[c].Center);
                }

                long n = sites.Count;
                for (int i = 0; i < Adjacent.Length; i++)
                    Adjacent[i] = -1;
                var open = new Dictionary<long, int>();
                var face = new int[Dimension];
                for (int c = 0; c < Count; c++)
                    for (int k = 0; k < size; k++)
                    {
                        long key = FaceKey(cells[c].Vertices, k, n, face);
                        if (open.TryGetValue(key, out int other))
                        {
                            Adjacent[c * size + k] = other / size;
                            Adjacent[other] = c;
                        }
                        else
                            open[key] = c * size + k;
                    }
            }

            public bool Holds(int c, double[] p)
            {
                return Simplex.Distance2(p, Centers[c]) < Radii2[c];
            }
        }

        /// <summary>
        /// One thread's interpolation state: marks per cell and per fixed point, and buffers that
        /// are reused from point to point.
        /// </summary>
        private class Query
        {
            private readonly Mesh mesh;
            private readonly int d;
            private readonly int size;
            private readonly int[] tested;
            private readonly int[] replaced;
            private int stamp;
            public int Last;
            private readonly List<int> conflict = new List<int>();
            // Corners of the taken region: the replaced cells' centres, then the new cells' centres
            // (d coordinates each); each with the fixed points it touches (the new cells' face, -1
            // for p).
            private int corners;
            private double[] cornerPositions = new double[256];
            private int[] cornerSites = new int[256];
            private readonly int[] siteStamp;
            private readonly int[] siteSlot;
            private readonly List<int> neighbours = new List<int>();
            private double[] stolen = new double[16];
            // The faces of the taken regions (p|q for each neighbour, then q|r), each a chain of
            // entries naming corners; a q|r face is found by the neighbours' slots.
            private int faces;
            private int[] head = new int[64];
            private int[] tail = new int[64];
            private int[] faceQ = new int[64];
            private int[] faceR = new int[64];
            private int entries;
            private int[] next = new int[256];
            private int[] entryCorner = new int[256];
            private int[] edgeStamp = new int[0];
            private int[] edgeOf = new int[0];
            private int[] polygon = new int[16];
            private double[] angles = new double[16];
            private int[] order = new int[16];
            private double[] around = new double[48];
            private readonly double[][] simplex;
            private readonly double[,] matrix;

            public Query(Mesh mesh)
            {
                this.mesh = mesh;
                d = mesh.Dimension;
                size = d + 1;
                tested = new int[mesh.Count];
                replaced = new int[mesh.Count];
                siteStamp = new int[mesh.Sites.Count];
                siteSlot = new int[mesh.Sites.Count];
                simplex = new double[size][];
                matrix = new double[d, d];
            }

            /// <summary>
            /// The Sibson blend of the fixed points' values at p, or null when p takes no region.
            /// </summary>
            public double[] Interpolate(double[] p, DelaunayVertex[] fixedPoints)
            {
                int first = Locate(p);
                if (first < 0)
                    return null;
                stamp++;
                conflict.Clear();
                conflict.Add(first);
                replaced[first] = tested[first] = stamp;
                for (int j = 0; j < conflict.Count; j++)
                    for (int k = 0; k < size; k++)
                    {
                        int c = mesh.Adjacent[conflict[j] * size + k];
                        if (c >= 0 && tested[c] != stamp)
                        {
                            tested[c] = stamp;
                            if (mesh.Holds(c, p))
                            {
                                replaced[c] = stamp;
                                conflict.Add(c);
                            }
                        }
                    }

                // Faces whose other side is not replaced bound the hole; each gives a new cell with p.
                corners = 0;
                neighbours.Clear();
                foreach (int c in conflict)
                {
                    int corner = AddCorner(mesh.Centers[c]);
                    for (int k = 0; k < size; k++)
                    {
                        int q = mesh.Vertices[c * size + k];
                        cornerSites[corner * size + k] = q;
                        if (siteStamp[q] != stamp)
                        {
                            siteStamp[q] = stamp;
                            siteSlot[q] = neighbours.Count;
                            neighbours.Add(q);
                        }
                    }
                }
                int replacedCount = corners;
                foreach (int c in conflict)
                    for (int k = 0; k < size; k++)
                    {
                        int other = mesh.Adjacent[c * size + k];
                        if (other >= 0 && replaced[other] == stamp)
                            continue;
                        for (int j = 0, f = 0; j < size; j++)
                            if (j != k)
                                simplex[f++] = mesh.Sites[mesh.Vertices[c * size + j]];
                        simplex[d] = p;
                        var center = Simplex.Circumcenter(simplex);
                        if (center == null)
                            continue;
                        int corner = AddCorner(center);
                        for (int j = 0, f = 0; j < size; j++)
                            if (j != k)
                                cornerSites[corner * size + f++] = mesh.Vertices[c * size + j];
                        cornerSites[corner * size + d] = -1;
                    }

                if (stolen.Length < neighbours.Count)
                {
                    stolen = new double[neighbours.Count * 2];
                    Array.Resize(ref head, Math.Max(head.Length, stolen.Length));
                    Array.Resize(ref tail, head.Length);
                    Array.Resize(ref faceQ, head.Length);
                    Array.Resize(ref faceR, head.Length);
                }
                if (d != 3)
                    Volumes();
                else
                    Volumes3(p, replacedCount);
                double total = 0;
                for (int s = 0; s < neighbours.Count; s++)
                    total += stolen[s];
                if (!(total > 0))
                    return null;
                var values = new double[fixedPoints[0].outputVals.Length];
                for (int s = 0; s < neighbours.Count; s++)
                    for (int k = 0; k < values.Length; k++)
                        values[k] += fixedPoints[neighbours[s]].outputVals[k] * stolen[s] / total;
                return values;
            }

            private int AddCorner(double[] center)
            {
                if (cornerSites.Length < (corners + 1) * size)
                {
                    Array.Resize(ref cornerSites, cornerSites.Length * 2);
                    Array.Resize(ref cornerPositions, cornerPositions.Length * 2);
                }
                Array.Copy(center, 0, cornerPositions, corners * d, d);
                return corners++;
            }

            /// <summary>
            /// In any dimension the region taken from q is the hull of its corners.
            /// </summary>
            private void Volumes()
            {
                var lists = neighbours.Select(q => new List<double[]>()).ToList();
                for (int corner = 0; corner < corners; corner++)
                    for (int k = 0; k < size; k++)
                    {
                        int q = cornerSites[corner * size + k];
                        if (q >= 0)
                        {
                            var position = new double[d];
                            Array.Copy(cornerPositions, corner * d, position, 0, d);
                            lists[siteSlot[q]].Add(position);
                        }
                    }
                for (int s = 0; s < neighbours.Count; s++)
                    stolen[s] = HullVolume(lists[s]);
            }

            /// <summary>
            /// In 3D the region taken from q is bounded by the p|q bisector (the new cells' corners
            /// at q) and by the q|r bisectors of the replaced cells' edges q-r (the corners of the
            /// cells on that edge); its volume is the sum of the pyramids from p over those faces.
            /// </summary>
            private void Volumes3(double[] p, int replacedCount)
            {
                // Each face's corners are chained in the order of the corners: the p|q faces first
                // (one per neighbour), then the q|r faces in the order they are met.
                int m = neighbours.Count;
                if (edgeStamp.Length < m * m)
                {
                    edgeStamp = new int[m * m * 2];
                    edgeOf = new int[m * m * 2];
                }
                faces = m;
                entries = 0;
                for (int s = 0; s < m; s++)
                    head[s] = -1;
                for (int corner = replacedCount; corner < corners; corner++)
                    for (int a = 0; a < d; a++)
                        Chain(siteSlot[cornerSites[corner * size + a]], corner);
                int[] sites = cornerSites;
                for (int corner = 0; corner < corners; corner++)
                    for (int a = 0; a < size; a++)
                    {
                        int q = sites[corner * size + a];
                        if (q < 0)
                            continue;
                        for (int b = 0; b < size; b++)
                        {
                            int r = sites[corner * size + b];
                            if (q >= r)
                                continue;
                            int pair = siteSlot[q] * m + siteSlot[r];
                            if (edgeStamp[pair] != stamp)
                            {
                                edgeStamp[pair] = stamp;
                                edgeOf[pair] = faces;
                                if (head.Length <= faces)
                                {
                                    Array.Resize(ref head, faces * 2);
                                    Array.Resize(ref tail, faces * 2);
                                    Array.Resize(ref faceQ, faces * 2);
                                    Array.Resize(ref faceR, faces * 2);
                                }
                                head[faces] = -1;
                                faceQ[faces] = q;
                                faceR[faces] = r;
                                faces++;
                            }
                            Chain(edgeOf[pair], corner);
                        }
                    }

                for (int s = 0; s < m; s++)
                    stolen[s] = Pyramid(p, mesh.Sites[neighbours[s]], p, s);
                for (int f = m; f < faces; f++)
                {
                    // The face on the q|r bisector is the same for q and r, seen from opposite sides.
                    int q = faceQ[f], r = faceR[f];
                    double share = Pyramid(p, mesh.Sites[r], mesh.Sites[q], f);
                    stolen[siteSlot[q]] += share;
                    stolen[siteSlot[r]] -= share;
                }
                // A point on or outside the hull has an open region, whose faces above do not
                // close it: no neighbour gives a negative share, so the blend stays within them.
                for (int s = 0; s < m; s++)
                    stolen[s] = Math.Max(0, stolen[s]);
            }

            private void Chain(int face, int corner)
            {
                if (entries == next.Length)
                {
                    Array.Resize(ref next, entries * 2);
                    Array.Resize(ref entryCorner, entries * 2);
                }
                next[entries] = -1;
                entryCorner[entries] = corner;
                if (head[face] < 0)
                    head[face] = entries;
                else
                    next[tail[face]] = entries;
                tail[face] = entries++;
            }

            /// <summary>
            /// Signed volume of the pyramid from apex over the convex polygon of the face's corners,
            /// which lie on a plane whose outward normal points from "from" to "to".
            /// </summary>
            private double Pyramid(double[] apex, double[] to, double[] from, int face)
            {
                int count = 0;
                for (int e = head[face]; e >= 0; e = next[e])
                {
                    if (count == polygon.Length)
                        Array.Resize(ref polygon, count * 2);
                    polygon[count++] = entryCorner[e] * 3;
                }
                if (count < 3)
                    return 0;
                double[] x = cornerPositions;
                double n0 = to[0] - from[0], n1 = to[1] - from[1], n2 = to[2] - from[2];
                double length = Math.Sqrt(n0 * n0 + n1 * n1 + n2 * n2);
                n0 /= length;
                n1 /= length;
                n2 /= length;
                double m0 = 0, m1 = 0, m2 = 0;
                for (int i = 0; i < count; i++)
                {
                    int c = polygon[i];
                    m0 += x[c] / count;
                    m1 += x[c + 1] / count;
                    m2 += x[c + 2] / count;
                }
                if (angles.Length < count)
                {
                    angles = new double[count * 2];
                    order = new int[count * 2];
                    around = new double[count * 6];
                }
                double[] v = around;
                int far = 0;
                double farDistance = -1;
                for (int i = 0; i < count; i++)
                {
                    int c = polygon[i];
                    double a0 = x[c] - m0, a1 = x[c + 1] - m1, a2 = x[c + 2] - m2;
                    v[i * 3] = a0;
                    v[i * 3 + 1] = a1;
                    v[i * 3 + 2] = a2;
                    double distance = a0 * a0 + a1 * a1 + a2 * a2;
                    if (distance > farDistance)
                    {
                        far = i;
                        farDistance = distance;
                    }
                }
                double uLength = Math.Sqrt(farDistance);
                if (uLength == 0)
                    return 0;
                double u0 = v[far * 3] / uLength, u1 = v[far * 3 + 1] / uLength, u2 = v[far * 3 + 2] / uLength;
                double w0 = n1 * u2 - n2 * u1, w1 = n2 * u0 - n0 * u2, w2 = n0 * u1 - n1 * u0;
                double[] sorted = angles;
                int[] turn = order;
                for (int i = 0; i < count; i++)
                {
                    double a0 = v[i * 3], a1 = v[i * 3 + 1], a2 = v[i * 3 + 2];
                    double angle = Math.Atan2(a0 * w0 + a1 * w1 + a2 * w2, a0 * u0 + a1 * u1 + a2 * u2);
                    int j = i;
                    for (; j > 0 && sorted[j - 1] > angle; j--)
                    {
                        sorted[j] = sorted[j - 1];
                        turn[j] = turn[j - 1];
                    }
                    sorted[j] = angle;
                    turn[j] = i * 3;
                }
                double area = 0;
                for (int i = 0; i < count; i++)
                {
                    int a = turn[i], b = turn[i + 1 < count ? i + 1 : 0];
                    double c0 = v[a + 1] * v[b + 2] - v[a + 2] * v[b + 1];
                    double c1 = v[a + 2] * v[b] - v[a] * v[b + 2];
                    double c2 = v[a] * v[b + 1] - v[a + 1] * v[b];
                    area += c0 * n0 + c1 * n1 + c2 * n2;
                }
                int first = polygon[0];
                return Math.Abs(area) / 2 * ((x[first] - apex[0]) * n0 + (x[first + 1] - apex[1]) * n1 + (x[first + 2] - apex[2]) * n2) / 3;
            }

            /// <summary>
            /// A cell whose circumsphere holds p: walks from the last cell over the faces p lies
            /// beyond; where the walk stops short (the hull), the cells are tested in turn from there.
            /// -1 when none holds p.
            /// </summary>
            private int Locate(double[] p)
            {
                if (mesh.Count == 0)
                    return -1;
                int c = Last;
                for (int steps = 0; steps < mesh.Count; steps++)
                {
                    if (mesh.Holds(c, p))
                        return Last = c;
                    int next = -1;
                    for (int t = 0; t < size && next < 0; t++)
                    {
                        int i = (steps + t) % size;
                        if (Beyond(c, i, p))
                            next = mesh.Adjacent[c * size + i];
                    }
                    if (next < 0)
                        break;
                    c = next;
                }
                for (int t = 0; t < mesh.Count; t++)
                {
                    int cell = (Last + t) % mesh.Count;
                    if (mesh.Holds(cell, p))
                        return Last = cell;
                }
                return -1;
            }

            /// <summary>
            /// Whether p lies strictly on the other side of the cell's face opposite vertex i.
            /// </summary>
            private bool Beyond(int c, int i, double[] p)
            {
                double[] origin = mesh.Sites[mesh.Vertices[c * size + (i == 0 ? 1 : 0)]];
                return Side(c, i, origin, p) * Side(c, i, origin, mesh.Sites[mesh.Vertices[c * size + i]]) < 0;
            }

            private double Side(int c, int i, double[] origin, double[] x)
            {
                int row = 0;
                for (int j = (i == 0 ? 2 : 1); j < size; j++)
                {
                    if (j == i)
                        continue;
                    double[] v = mesh.Sites[mesh.Vertices[c * size + j]];
                    for (int k = 0; k < d; k++)
                        matrix[row, k] = v[k] - origin[k];
                    row++;
                }
                for (int k = 0; k < d; k++)
                    matrix[row, k] = x[k] - origin[k];
                return Simplex.Determinant(matrix, d);
            }
        }

        private static long FaceKey(int[] vertices, int omit, long n, int[] face)
        {
            int f = 0;
            for (int j = 0; j < vertices.Length; j++)
            {
                if (j == omit)
                    continue;
                // Kept sorted as it is filled.
                int at = f++;
                for (; at > 0 && face[at - 1] > vertices[j]; at--)
                    face[at] = face[at - 1];
                face[at] = vertices[j];
            }
            long key = 0;
            foreach (int v in face)
                key = key * n + v;
            return key;
        }

        /// <summary>
        /// Volume (area in 2D) of the convex hull of the points: the sum of its Delaunay simplices.
        /// </summary>
        private static double HullVolume(List<double[]> points)
        {
            int d = points[0].Length;
            var distinct = new List<double[]>();
            foreach (var p in points)
                if (!distinct.Any(x => Simplex.Distance2(x, p) < 1e-18))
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
                volume += Math.Abs(Simplex.Determinant(m, d)) / factorial;
            }
            return volume;
        }

        public void Dispose()
        {
        }
    }
}
