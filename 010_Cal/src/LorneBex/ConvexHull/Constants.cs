/*
 * Holds the shared plane-distance tolerance for the convex hull code.
 */
namespace LorneBex.ConvexHull
{
    internal static class Constants
    {
        public const double PlaneDistanceTolerance = 1e-7;
    }
}
