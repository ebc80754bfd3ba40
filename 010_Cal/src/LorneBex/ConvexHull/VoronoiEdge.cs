using System;
using System.Linq;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// A Voronoi edge: it joins the circumcentres of two neighbouring Delaunay cells.
    /// </summary>
    public class VoronoiEdge<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>
    {
        public TCell Source { get; set; }

        public TCell Target { get; set; }
    }

    /// <summary>
    /// The open Voronoi edge leaving a hull cell's circumcentre, cut at EndPoint.
    /// </summary>
    public class VoronoiPerimeterEdge<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>
    {
        public VoronoiPerimeterEdge(TCell source, double[] endPoint)
        {
            Source = source;
            EndPoint = endPoint;
        }

        public TCell Source { get; private set; }

        public double[] EndPoint { get; private set; }
    }

    public static class VoronoiHelpers
    {
        /// <summary>
        /// 1 when c is left of the line a to b (first two coordinates), -1 when right, 0 on it.
        /// </summary>
        public static double IsLeft(double[] a, double[] b, double[] c)
        {
            return Math.Sign((b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]));
        }

        /// <summary>
        /// Centroid of a cell's vertices.
        /// </summary>
        public static double[] Center<TVertex, TCell>(TriangulationCell<TVertex, TCell> cell)
            where TVertex : IVertex
            where TCell : TriangulationCell<TVertex, TCell>
        {
            int d = cell.Vertices[0].Position.Length;
            var center = new double[d];
            foreach (var v in cell.Vertices)
                for (int i = 0; i < d; i++)
                    center[i] += v.Position[i];
            for (int i = 0; i < d; i++)
                center[i] /= cell.Vertices.Length;
            return center;
        }
    }
}
