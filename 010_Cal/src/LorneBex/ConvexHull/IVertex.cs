using System.Collections.Generic;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// A point of any dimension; the length of Position is the number of dimensions.
    /// </summary>
    public interface IVertex
    {
        /// <summary>
        /// Each element of the double represents the value of a dimension
        /// </summary>
        double[] Position { get; set; }

        /// <summary>
        /// Identifies the point across copies and meshes (set from the first position).
        /// </summary>
        string LocationKey { get; }

        /// <summary>
        /// The values carried by the point, interpolated at new points.
        /// </summary>
        double[] Values { get; set; }

        /// <summary>
        /// Area (2D) or volume (3D) of the point's Voronoi region; NaN until computed.
        /// </summary>
        double Weight { get; set; }

        ulong ColorspaceIndex { get; set; }

        /// <summary>
        /// Voronoi edges between the cells around the point, filled by VoronoiMesh.Create.
        /// </summary>
        List<object> Edges { get; }

        /// <summary>
        /// Outgoing edges of the point's open (hull) Voronoi region.
        /// </summary>
        List<object> PerimeterEdges { get; }

        /// <summary>
        /// Natural neighbours: points sharing a Delaunay cell face with this one.
        /// </summary>
        List<IVertex> Neighbors { get; }

        /// <summary>
        /// Corners of the point's Voronoi region.
        /// </summary>
        List<MIPosition> VoronoiVertecies { get; }

        /// <summary>
        /// Copy of position, values, weight and key, with empty mesh lists.
        /// </summary>
        IVertex SimpleCopy();
    }
}
