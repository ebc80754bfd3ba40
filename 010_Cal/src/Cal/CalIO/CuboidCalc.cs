/*
 * Tests whether a point lies in or on a cuboid, given its eight corners, by requiring
 * PlaneCalc.PointOnOrInsidePlane to hold for each of the six faces.
 */
using Cal.CalIO;
using System.Linq.Expressions;

namespace Cal.CalIO
{
    public static class CuboidCalc
    {
        public static bool PointInsideCuboid(Point3D testPoint, Point3D TopNW, Point3D TopNE, Point3D TopSW, Point3D TopSE, Point3D BottomNW, Point3D BottomNE, Point3D BottomSW, Point3D BottomSE)
        {
            // Each face's corner order sets the direction of its normal, and a point counts as
            // inside on the side opposite the normal, so every triple must give an outward normal.
            bool topIn = PlaneCalc.PointOnOrInsidePlane(testPoint, TopNW, TopNE, TopSE);
            bool leftIn = PlaneCalc.PointOnOrInsidePlane(testPoint, BottomNW, TopNW, TopSW);
            bool rightIn = PlaneCalc.PointOnOrInsidePlane(testPoint, TopSE, TopNE, BottomNE);
            bool frontIn = PlaneCalc.PointOnOrInsidePlane(testPoint, BottomSW, TopSW, TopSE);
            bool backIn = PlaneCalc.PointOnOrInsidePlane(testPoint, BottomNE, TopNE, TopNW);
            bool bottomIn = PlaneCalc.PointOnOrInsidePlane(testPoint, BottomSE, BottomNE, BottomNW);

            return topIn && leftIn && rightIn && frontIn && backIn && bottomIn;
        }
    }
}
