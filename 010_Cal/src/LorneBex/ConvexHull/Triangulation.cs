using System;
using System.Collections.Generic;

namespace LorneBex.ConvexHull
{
    public static class Triangulation
    {
        public static ITriangulation<TVertex, DefaultTriangulationCell<TVertex>> CreateDelaunay<TVertex>(IList<TVertex> data)
            where TVertex : IVertex
        {
            return DelaunayTriangulation<TVertex, DefaultTriangulationCell<TVertex>>.Create(data);
        }

        /// <summary>
        /// |det(b - a, c - a, d - a)| / 6.
        /// </summary>
        public static double VolumeOfTetrahedron(IVertex a, IVertex b, IVertex c, IVertex d)
        {
            double[] u = Difference(b, a);
            double[] v = Difference(c, a);
            double[] w = Difference(d, a);
            double det = u[0] * (v[1] * w[2] - v[2] * w[1])
                       - u[1] * (v[0] * w[2] - v[2] * w[0])
                       + u[2] * (v[0] * w[1] - v[1] * w[0]);
            return Math.Abs(det) / 6.0;
        }

        private static double[] Difference(IVertex p, IVertex q)
        {
            return new[] { p.Position[0] - q.Position[0], p.Position[1] - q.Position[1], p.Position[2] - q.Position[2] };
        }
    }
}
