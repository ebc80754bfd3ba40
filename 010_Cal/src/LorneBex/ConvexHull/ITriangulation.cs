using System.Collections.Generic;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// TCell must derive from TriangulationCell and have a parameterless constructor, so cells can
    /// be created generically.
    /// </summary>
    public interface ITriangulation<TVertex, TCell> where TVertex : IVertex where TCell : TriangulationCell<TVertex, TCell>, new()
    {
        IEnumerable<TCell> Cells { get; }
    }
}
