using System;

namespace Cal.CalIO
{
    /// <summary>
    /// A 3D vector in single precision. The constructors from Point3D and IXYZ are in PlaneCalc.cs.
    /// </summary>
    public partial struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(double x, double y, double z)
        {
            X = (float)x;
            Y = (float)y;
            Z = (float)z;
        }

        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return new Vector3(left.Y * right.Z - left.Z * right.Y,
                               left.Z * right.X - left.X * right.Z,
                               left.X * right.Y - left.Y * right.X);
        }

        public float Length()
        {
            return (float)Math.Sqrt(Dot(this, this));
        }

        public static Vector3 Normalize(Vector3 value)
        {
            float length = value.Length();
            return new Vector3(value.X / length, value.Y / length, value.Z / length);
        }
    }

    /// <summary>
    /// The plane A x + B y + C z + D = 0 through three points; (A, B, C) is the unit normal.
    /// </summary>
    public struct Plane
    {
        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        public Vector3 Normal;
        public float D;

        public float A { get { return Normal.X; } }
        public float B { get { return Normal.Y; } }
        public float C { get { return Normal.Z; } }
    }
}
