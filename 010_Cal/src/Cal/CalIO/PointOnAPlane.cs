/*
 * Computes where a plane through three 3D points lies above a given position, and tests whether a
 * 2D point falls inside a triangle. GetZ builds the plane from two edge vectors of the three
 * points and solves it for Z. GetY reuses GetZ by swapping the roles of Y and Z. PointInTriangle
 * compares the signs of three edge cross products.
 */
namespace Cal.CalIO
{
    public static class PointOnAPlane
    {
        public static double GetZ(double pointX, double pointY, double pp1X, double pp1Y , double pp1Z
            ,double pp2X, double pp2Y, double pp2Z,
            double pp3X,double pp3Y, double pp3Z)
        {
            planeV v1 = new planeV();
            v1.X = pp1X - pp2X;
            v1.Y = pp1Y - pp2Y;
            v1.Z = pp1Z - pp2Z;
            planeV v2 = new planeV();
            v2.X = pp1X - pp3X;
            v2.Y = pp1Y - pp3Y;
            v2.Z = pp1Z - pp3Z;

            // A, B and C are the cross product of the two edge vectors, which is the plane's
            // normal. D is chosen so that the first point satisfies Ax + By + Cz + D = 0.
            double A = (v1.Y * v2.Z - v1.Z * v2.Y),
                  B = (v1.Z * v2.X - v1.X * v2.Z),
                  C = (v1.X * v2.Y - v1.Y * v2.X),
                  D = -(pp1X * (v1.Y * v2.Z - (v1.Z * v2.Y))) -
                       (pp1Y * (v1.Z * v2.X - (v1.X * v2.Z))) -
                       (pp1Z * (v1.X * v2.Y - (v1.Y * v2.X))); 

           
            // Solves the plane equation for z. If the three points are collinear when seen from
            // above, C is 0 and the division yields infinity or NaN.
            var result = -(A * pointX + B * pointY + D) / C;

            return result;
        }

        public static double GetY(double pointX, double pointZ, double pp1X, double pp1Y, double pp1Z
            , double pp2X, double pp2Y, double pp2Z,
            double pp3X, double pp3Y, double pp3Z)
        {
            // Passing the Z values in the Y slots, and the Y values in the Z slots, makes GetZ
            // solve for Y.
            return GetZ(pointX, pointZ, pp1X, pp1Z, pp1Y, pp2X, pp2Z, pp2Y, pp3X, pp3Z, pp3Y);
        }
        private static double sign(PointD p1, PointD p2, PointD p3)
        {
            return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
        }

        public static bool PointInTriangle(PointD pt, PointD v1, PointD v2, PointD v3)
        {
            bool b1, b2, b3;

            b1 = sign(pt, v1, v2) < 0.0d;
            b2 = sign(pt, v2, v3) < 0.0d;
            b3 = sign(pt, v3, v1) < 0.0d;

            // The point counts as inside when all three signs agree, which works whichever way v1,
            // v2, v3 wind. A sign of exactly 0 counts as not negative.
            return ((b1 == b2) && (b2 == b3));
        }

    }
}
