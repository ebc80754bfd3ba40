/*
 * Provides small value and reflection helpers. PointD and Point3D are mutable double coordinate
 * structs with componentwise equality, hashing and text output; Point3D also supports vector
 * addition and subtraction. DynamicClass gives any derived type a ToString that lists its public
 * instance properties. DynamicProperty pairs a required name with a required Type. Signature
 * groups a sequence of DynamicProperty into an ordered key with a precomputed hash and
 * position-by-position equality.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    public struct PointD
    {
        // don't set the X or Y members independently
        // always use the double[] Position array
        public double[] Point
        {
            get
            {
                // Returns a new array on every read, so writing into the returned array does not
                // change X or Y.
                return new double[2] { X, Y };
            }
        }

        public double X { get; set; }

        public double Y { get; set; }

        public PointD(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public PointD(PointF point)
            : this()
        {
            X = point.X;
            Y = point.Y;
        }

        public static bool operator ==(PointD lhObj, PointD rhObj)
        {
            if (lhObj == null || rhObj == null)
            {
                return lhObj == rhObj;
            }
            if (lhObj.X == rhObj.X && lhObj.Y == rhObj.Y)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(PointD lhObj, PointD rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override bool Equals(object obj)
        {
            return (obj is PointD && this == (PointD)obj);
        }

        public override int GetHashCode()
        {
            // XORs the two coordinate hashes, so swapped coordinates such as (1,2) and (2,1) share
            // a hash; equality still tells them apart.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        /// <summary>
        /// Reading returns the fresh array from Point. Writing needs exactly two elements: {0.3,
        /// 0.6} sets X to 0.3 and Y to 0.6. Null throws ArgumentNullException, and any other length
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public double[] Position
        {
            get { return Point; }
            set
            {
                if (value != null)
                {
                    if (value.Length == 2)
                    {
                        X = value[0];
                        Y = value[1];
                    }
                    else
                        throw new ArgumentOutOfRangeException("value", "value must be of length 2.");
                }
                else
                    throw new ArgumentNullException("value");
            }
        }
    }

    public struct Point3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Copies the Xn, Yn and Zn components straight into X, Y and Z without scaling.
        /// </summary>
        public Point3D(IXnYnZn xyzPoint)
            : this()
        {
            X = xyzPoint.Xn;
            Y = xyzPoint.Yn;
            Z = xyzPoint.Zn;
        }

        public Point3D(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static bool operator ==(Point3D lhObj, Point3D rhObj)
        {
            if (lhObj == null || rhObj == null)
            {
                return lhObj == rhObj;
            }
            if (lhObj.X == rhObj.X && lhObj.Y == rhObj.Y && lhObj.Z == rhObj.Z)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(Point3D lhObj, Point3D rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override bool Equals(object obj)
        {
            return (obj is Point3D && this == (Point3D)obj);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        /// <summary>
        /// Componentwise difference: (3,4,5) minus (1,1,1) gives (2,3,4). Formulas.LineDistance
        /// works from the same per-axis differences.
        /// </summary>
        public static Point3D operator -(Point3D lhObj, Point3D rhObj)
        {
            return new Point3D(lhObj.X - rhObj.X, lhObj.Y - rhObj.Y, lhObj.Z - rhObj.Z);
        }

        public static Point3D operator +(Point3D lhObj, Point3D rhObj)
        {
            return new Point3D(lhObj.X + rhObj.X, lhObj.Y + rhObj.Y, lhObj.Z + rhObj.Z);
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}, Z: {2}", X, Y, Z);
        }
    }

    public abstract class DynamicClass
    {
        public override string ToString()
        {
            // Reads only public instance properties through reflection on the runtime type, so a
            // derived class prints its own properties, for example {Name=abc, Size=3}. A null
            // value appends nothing after the equals sign.
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            for (int i = 0; i < props.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(props[i].Name);
                sb.Append("=");
                sb.Append(props[i].GetValue(this, null));
            }
            sb.Append("}");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Represents a dynamically defined custom property which can be used to
    /// dynamically create types.
    /// </summary>
    public class DynamicProperty
    {
        private readonly string name;
        private readonly Type type;

        /// <summary>
        /// construct a new dynamicProperty.
        /// </summary>
        /// <param name="name">name of the property given</param>
        /// <param name="type">type that is defined</param>
        public DynamicProperty(string name, Type type)
        {
            // Both arguments are required; null for either throws ArgumentNullException before any
            // field is set.
            if (name == null)
                throw new ArgumentNullException("name");
            if (type == null)
                throw new ArgumentNullException("type");
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// get the name
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// get the type
        /// </summary>
        public Type Type
        {
            get { return type; }
        }
    }

    class Signature : IEquatable<Signature>
    {
        public int hashCode;
        public DynamicProperty[] properties;

        public Signature(IEnumerable<DynamicProperty> properties)
        {
            // Keeps the properties as an array in their given order, which Equals compares
            // position by position.
            this.properties = properties.ToArray();
            hashCode = 0;
            foreach (DynamicProperty p in properties)
            {
                // The hash XORs each name hash and type hash, so it ignores order. Two signatures
                // with the same properties in a different order share a hash but are unequal under
                // Equals.
                hashCode ^= p.Name.GetHashCode() ^ p.Type.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Signature))
                return false;
            return Equals((Signature)obj);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public bool Equals(Signature other)
        {
            // Two signatures are equal only when their lengths match and every position has the
            // same name and the same Type.
            if (properties.Length != other.properties.Length)
                return false;
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].Name != other.properties[i].Name ||
                    properties[i].Type != other.properties[i].Type)
                    return false;
            }
            return true;
        }
    }
}
