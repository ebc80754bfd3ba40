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
    }
}
