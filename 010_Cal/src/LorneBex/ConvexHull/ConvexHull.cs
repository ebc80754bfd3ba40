using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// A face of a convex hull: an edge in 2D, a triangle in 3D.
    /// </summary>
    public abstract class ConvexFace<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
    }

    public class DefaultConvexFace<TVertex> : ConvexFace<TVertex, DefaultConvexFace<TVertex>>
        where TVertex : IVertex
    {
    }

    /// <summary>
    /// Convex hull of a point set: the faces of its Delaunay triangulation that no second cell
    /// shares.
    /// </summary>
    public class ConvexHull<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>, new()
    {
        public IEnumerable<TVertex> Points { get; private set; }

        public IEnumerable<TFace> Faces { get; private set; }

        private ConvexHull()
        {
        }

        public static ConvexHull<TVertex, TFace> Create(IList<TVertex> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var simplices = DelaunayTriangulation<TVertex, DefaultTriangulationCell<TVertex>>.Triangulate(data.Select(v => v.Position).ToList());

            var count = new Dictionary<string, int[]>();
            var seen = new Dictionary<string, int>();
            foreach (var s in simplices)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    var face = s.Where((_, j) => j != i).OrderBy(v => v).ToArray();
                    string key = string.Join(",", face);
                    seen.TryGetValue(key, out int n);
                    seen[key] = n + 1;
                    count[key] = face;
                }
            }
            var faces = seen.Where(e => e.Value == 1)
                            .Select(e => new TFace() { Vertices = count[e.Key].Select(i => data[i]).ToArray() })
                            .ToList();
            var points = faces.SelectMany(f => f.Vertices).Distinct().ToList();
            return new ConvexHull<TVertex, TFace>() { Points = points, Faces = faces };
        }
    }
}
