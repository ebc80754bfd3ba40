/*
 * Plane and triangle geometry on Point3D and Vector3 values. The side-of-plane tests build a unit
 * normal from three vertices with GetNormal and take the sign of the test point's offset from the
 * first vertex along that normal; CuboidCalc uses these tests on each face. Other helpers
 * intersect a line with a plane, project a point onto a plane or onto the segment where a triangle
 * cuts a horizontal plane, order three points by angle, and test 2D and projected 3D triangle
 * containment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    public static class PlaneCalc
    {
        public static Vector3 GetNormal(Point3D point1, Point3D point2, Point3D point3)
        {
            Vector3 vert1 = new Vector3(point1.X, point1.Y, point1.Z);
            Vector3 vert2 = new Vector3(point2.X, point2.Y, point2.Z);
            Vector3 vert3 = new Vector3(point3.X, point3.Y, point3.Z);

            // The cross product of the edges v1→v2 and v1→v3 follows the right-hand rule, so
            // swapping two vertices flips the normal and every side test built on it.
            return Vector3.Normalize(Vector3.Cross(vert2 - vert1, vert3 - vert1));
        }
        public static Point3D PlanePointIntersection(Point3D lineOrigin, Vector3 lineVector, Plane p)
        {
            // With the plane Ax+By+Cz+D=0 and the line origin + k·vector, k = -(D + A·ox + B·oy +
            // C·oz) / (A·vx + B·vy + C·vz).
            double numerator = (0 - p.D) - (p.A * lineOrigin.X + p.B * lineOrigin.Y + p.C * lineOrigin.Z);
            float denominator = p.A * lineVector.X + p.B * lineVector.Y + p.C * lineVector.Z;
            double k;
            // A zero denominator means the line runs parallel to the plane; k falls back to 0, so
            // the line origin itself is returned.
            if (denominator == 0)
                k = 0;
            else
                k = numerator / denominator;

            double xIntersection = lineOrigin.X + lineVector.X * k;
            double yIntersection = lineOrigin.Y + lineVector.Y * k;
            double zIntersection = lineOrigin.Z + lineVector.Z * k;

            Point3D intersection = new Point3D(xIntersection, yIntersection, zIntersection);
            return intersection;
        }
        public static bool PointOnOrInsidePlane(Point3D testPoint, Point3D vertex1, Point3D vertex2, Point3D vertex3)
        {
            Vector3 normal = GetNormal(vertex1, vertex2, vertex3);
            
            Vector3 dis = new Vector3(testPoint.X - vertex1.X, testPoint.Y - vertex1.Y, testPoint.Z - vertex1.Z);
            
            // The dot product is positive on the side the normal points to, so inside here is the
            // opposite side; a point exactly on the plane gives 0 and passes both this test and
            // PointOnOrOutsidePlane.
            return Vector3.Dot(dis, normal) <= 0;
        }
        public static bool PointOnOrOutsidePlane(Point3D testPoint, Point3D vertex1, Point3D vertex2, Point3D vertex3)
        {
            Vector3 normal = GetNormal(vertex1, vertex2, vertex3);

            Vector3 dis = new Vector3(testPoint.X - vertex1.X, testPoint.Y - vertex1.Y, testPoint.Z - vertex1.Z);

            return Vector3.Dot(dis, normal) >= 0;
        }
        public static Point3D GetPointInsideTriangleMatchY(Point3D testPoint, Point3D vertex1, Point3D vertex2, Point3D vertex3)
        {
            //step 1, get x and z values on testPoint.Y for line vertex1 vertex2, and vertex2 to vertex3

            double line23_x, line23_z, line12_x, line12_z;

            var vertices = new Point3D[] { vertex1, vertex2, vertex3 };
            vertices = vertices.OrderBy(vert => vert.Y).ToArray();

            // After sorting, index 0 is the lowest vertex and index 2 the highest; if only the top
            // vertex sits at or above the test height, or all vertices do, the two edges from the
            // top vertex are cut, otherwise the two edges from the lowest vertex.
            if ((vertex1.Y >= testPoint.Y && vertex2.Y >= testPoint.Y && vertex3.Y >= testPoint.Y)
                || (vertices[2].Y >= testPoint.Y && vertices[0].Y <= testPoint.Y && vertices[1].Y <= testPoint.Y))
            {
                // Each PointD puts Y second, so the helper returns the X, and with Z first the Z,
                // of an edge at height testPoint.Y; the four results are the x-z coordinates of
                // the two cut points.
                line23_x = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[2].X, vertices[2].Y), 
                    new PointD(vertices[0].X, vertices[0].Y));
                line23_z = Formulas.GetXonLine(testPoint.Y,  
                    new PointD(vertices[2].Z, vertices[2].Y), 
                    new PointD(vertices[0].Z, vertices[0].Y));

                line12_x = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[2].X, vertices[2].Y), 
                    new PointD(vertices[1].X, vertices[1].Y));
                line12_z = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[2].Z, vertices[2].Y), 
                    new PointD(vertices[1].Z, vertices[1].Y));
            }
            else
            {
                line23_x = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[0].X, vertices[0].Y), 
                    new PointD(vertices[1].X, vertices[1].Y));
                line23_z = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[0].Z, vertices[0].Y), 
                    new PointD(vertices[1].Z, vertices[1].Y));

                line12_x = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[0].X, vertices[0].Y), 
                    new PointD(vertices[2].X, vertices[2].Y));
                line12_z = Formulas.GetXonLine(testPoint.Y, 
                    new PointD(vertices[0].Z, vertices[0].Y), 
                    new PointD(vertices[2].Z, vertices[2].Y));
            }

            

            // Despite the names these are the z and x differences, dz and dx, between the two cut
            // points.
            double slope23_x = line12_z - line23_z; // y value
            double slope12_x = line12_x - line23_x; // x value

            // slope23 = dz/dx is the segment's slope and slope12 = -dx/dz the slope of its
            // perpendicular.
            double slope23 = slope23_x / slope12_x;
            double slope12 = -slope12_x / slope23_x;

            double perpIntercept23 = line23_z - line23_x * slope23;
            double perpIntercept = testPoint.Z - testPoint.X * slope12;

            double line23_Min_x = Math.Min(line23_x, line12_x);
            double line23_Max_x = Math.Max(line23_x, line12_x);

            // This solves for the foot of the perpendicular from the test point: for cut points
            // (0,0) and (2,2) and test (x,z) = (2,0), slopes are 1 and -1, intercepts 0 and 2, so
            // x = (2-0)/(1+1) = 1 and z = 1.
            double xIntersection = (perpIntercept - perpIntercept23) / (slope23 - slope12);
            // Clamping x and z to the cut points' ranges pulls a foot that lies beyond an end back
            // onto the segment.
            xIntersection = Math.Max(line23_Min_x, xIntersection);
            xIntersection = Math.Min(line23_Max_x, xIntersection);

            double linez_Min_z = Math.Min(line23_z, line12_z);
            double linez_Max_z = Math.Max(line23_z, line12_z);

            double zIntersection = xIntersection * slope23 + perpIntercept23;
            zIntersection = Math.Max(linez_Min_z, zIntersection);
            zIntersection = Math.Min(linez_Max_z, zIntersection);

            double slope1223_x = -slope12_x;
            double slope1223_z = slope23_x;

            // This expands to dz·dz + dx·dx, which is zero only when both cut points coincide.
            double determinant = slope23_x * slope1223_z - slope12_x * slope1223_x;

            if (determinant == 0)
                throw new Exception("Lines are parallel");
            return new Point3D(xIntersection, testPoint.Y, zIntersection);
        }
        /// <summary>
        /// The signed distance times the unit normal is subtracted from testPoint. This relies on
        /// Plane.Normal pointing the same way as the sign of DistanceToPlane.
        /// </summary>
        public static Point3D ClosestPointOnPlane(Point3D testPoint, Point3D vertex1, Point3D vertex2, Point3D vertex3)
        {
            Vector3 vector1 = new Vector3(vertex1.X, vertex1.Y, vertex1.Z);
            Vector3 vector2 = new Vector3(vertex2.X, vertex2.Y, vertex2.Z);
            Vector3 vector3 = new Vector3(vertex3.X, vertex3.Y, vertex3.Z);
            Vector3 point = new Vector3(testPoint.X, testPoint.Y, testPoint.Z);

            Plane plane = new Plane(vector1, vector2, vector3);

            double distance = DistanceToPlane(plane, point);

            double deltaX = plane.Normal.X * distance;
            double deltaY = plane.Normal.Y * distance;
            double deltaZ = plane.Normal.Z * distance;

            return new Point3D(testPoint.X - deltaX, testPoint.Y - deltaY, testPoint.Z - deltaZ);
        }
        public static double DistanceToPlane(Plane p, Vector3 v)
        {
            // The plane equation at v divided by the length of (A,B,C) gives a signed distance,
            // whose sign tells which side of the plane v lies on.
            return (p.A * v.X + p.B * v.Y + p.C * v.Z + p.D) /
                   Math.Sqrt(p.A * p.A + p.B * p.B + p.C * p.C);
        }
        public static List<Point3D> OrientPoints(CubeSide side, Point3D v1, Point3D v2, Point3D v3)
        {
            double xAvg = (side.LR_Value(v1) + side.LR_Value(v2) + side.LR_Value(v3))/3;
            double yAvg = (side.UD_Value(v1) + side.UD_Value(v2) + side.UD_Value(v3))/3;

            // Each point is keyed by the arctangent of its slope from the centroid in the side's
            // left-right and up-down values, which lies between -π/2 and π/2, and points come back
            // in ascending key order.
            var oriented = new List<Tuple<double, Point3D>>()
            {
                new Tuple<double, Point3D>(Math.Atan((side.UD_Value(v1) - yAvg) / (side.LR_Value(v1) - xAvg)), v1),
                new Tuple<double, Point3D>(Math.Atan((side.UD_Value(v2) - yAvg) / (side.LR_Value(v2) - xAvg)), v2),
                new Tuple<double, Point3D>(Math.Atan((side.UD_Value(v3) - yAvg) / (side.LR_Value(v3) - xAvg)), v3),
            }.OrderBy(pair => pair.Item1).ToList();

            return oriented.Select(pair => pair.Item2).ToList();
        }
        private static double sign(PointD p1, PointD p2, PointD p3)
        {
            // The 2D cross product of (p1-p3) and (p2-p3); its sign tells which side of the line
            // through p2 and p3 p1 lies on.
            return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
        }
        public static bool PointInTriangle(PointD pt, PointD v1, PointD v2, PointD v3)
        {
            bool b1 = sign(pt, v1, v2) < 0.0d;
            bool b2 = sign(pt, v2, v3) < 0.0d;
            bool b3 = sign(pt, v3, v1) < 0.0d;

            // All three edge tests must share a sign, which holds inside a triangle of either
            // winding; a zero result counts as non-negative.
            return ((b1 == b2) && (b2 == b3));
        }

        public static bool PointIn3dTriangle(Point3D pt, Point3D v1, Point3D v2, Point3D v3)
        {
            // The point must lie inside the triangle in each of the XY, XZ and ZY projections.
            return
               PointInTriangle(new PointD(pt.X, pt.Y), new PointD(v1.X, v1.Y), new PointD(v2.X, v2.Y), new PointD(v3.X, v3.Y)) &&
               PointInTriangle(new PointD(pt.X, pt.Z), new PointD(v1.X, v1.Z), new PointD(v2.X, v2.Z), new PointD(v3.X, v3.Z)) &&
               PointInTriangle(new PointD(pt.Z, pt.Y), new PointD(v1.Z, v1.Y), new PointD(v2.Z, v2.Y), new PointD(v3.Z, v3.Y));
        }
    }

    public partial struct Vector3
    {
        public Vector3(Point3D point)
            : this(point.X, point.Y, point.Z)
        {
        }

        public Vector3(IXYZ xyz)
            : this(xyz.X, xyz.Y, xyz.Z)
        {
        }
    }
}
