using System;
using System.Linq;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// A simplex of a Delaunay triangulation (triangle in 2D, tetrahedron in 3D).
    /// Adjacency[i] is the cell across the face opposite Vertices[i], null on the hull.
    /// </summary>
    public abstract class TriangulationCell<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>
    {
        private double[] _Circumcenter;

        public TVertex[] Vertices { get; set; }

        public TCell[] Adjacency { get; set; }

        /// <summary>
        /// Centre of the sphere through all vertices (a Voronoi region corner).
        /// </summary>
        public double[] CircumcenterPosition
        {
            get
            {
                if (_Circumcenter == null)
                    _Circumcenter = Simplex.Circumcenter(Vertices.Select(v => v.Position).ToArray());
                return _Circumcenter;
            }
        }
    }

    public class DefaultTriangulationCell<TVertex> : TriangulationCell<TVertex, DefaultTriangulationCell<TVertex>>
        where TVertex : IVertex
    {
    }

    /// <summary>
    /// Circumsphere of a simplex from the d linear equations 2 (p_i - p_0) . c = |p_i|^2 - |p_0|^2.
    /// </summary>
    internal static class Simplex
    {
        /// <summary>
        /// Null when the points are degenerate (no unique circumsphere).
        /// </summary>
        public static double[] Circumcenter(double[][] points)
        {
            int d = points[0].Length;
            var a = new double[d, d + 1];
            double p0 = 0;
            for (int j = 0; j < d; j++)
                p0 += points[0][j] * points[0][j];
            for (int i = 0; i < d; i++)
            {
                double[] p = points[i + 1];
                for (int j = 0; j < d; j++)
                {
                    a[i, j] = 2 * (p[j] - points[0][j]);
                    a[i, d] += p[j] * p[j];
                }
                a[i, d] -= p0;
            }
            return Solve(a, d);
        }

        /// <summary>
        /// Determinant of the n by n matrix (spelled out for 2 and 3; otherwise by elimination,
        /// which overwrites the matrix).
        /// </summary>
        public static double Determinant(double[,] m, int n)
        {
            if (n == 3)
                return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                     - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                     + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            if (n == 2)
                return m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0];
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

        public static double Distance2(double[] a, double[] b)
        {
            double sum = 0;
            for (int k = 0; k < a.Length; k++)
                sum += (a[k] - b[k]) * (a[k] - b[k]);
            return sum;
        }

        private static double[] Solve(double[,] a, int n)
        {
            double scale = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    scale = Math.Max(scale, Math.Abs(a[i, j]));
            if (scale == 0)
                return null;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                        pivot = row;
                if (Math.Abs(a[pivot, col]) < 1e-12 * scale)
                    return null;
                if (pivot != col)
                    for (int j = 0; j <= n; j++)
                    {
                        double t = a[col, j];
                        a[col, j] = a[pivot, j];
                        a[pivot, j] = t;
                    }
                for (int row = 0; row < n; row++)
                {
                    if (row == col)
                        continue;
                    double f = a[row, col] / a[col, col];
                    if (f == 0)
                        continue;
                    for (int j = col; j <= n; j++)
                        a[row, j] -= f * a[col, j];
                }
            }
            var x = new double[n];
            for (int i = 0; i < n; i++)
                x[i] = a[i, n] / a[i, i];
            return x;
        }
    }
}
