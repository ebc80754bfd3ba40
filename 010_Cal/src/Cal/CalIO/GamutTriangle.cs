/*
 * Stores red, green and blue chromaticity points, compares triangles vertex by vertex, and tests
 * whether a white point lies inside them from the signs of three cross products.
 */
using System.Windows;
using System.Windows.Media.Converters;

namespace Cal.CalIO
{
    public struct GamutTriangle
    {
        public PointD Red;
        public PointD Green;
        public PointD Blue;
        public GamutTriangle(PointD red, PointD green, PointD blue)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }
        public GamutTriangle(SingleColorTarget red, SingleColorTarget green, SingleColorTarget blue)
        {
            this.Red = new PointD(red.x, red.y);
            this.Green = new PointD(green.x, green.y);
            this.Blue = new PointD(blue.x, blue.y);
        }
        public GamutTriangle(CalGamut gamut)
        {
            this.Red = new PointD(gamut.Red.x, gamut.Red.y);
            this.Green = new PointD(gamut.Green.x, gamut.Green.y);
            this.Blue = new PointD(gamut.Blue.x, gamut.Blue.y);
        }
        public static bool operator ==(GamutTriangle lhObj, GamutTriangle rhObj)
        {
            // Boxing a struct never yields null, so this branch is never taken and equality always
            // comes from PointD's == on each vertex.
            if (((object)lhObj == null) || ((object)rhObj == null))
            {
                return (((object)lhObj) == ((object)rhObj));
            }
            else
            {
                if(lhObj.Red == rhObj.Red && lhObj.Green == rhObj.Green && lhObj.Blue == rhObj.Blue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public static bool operator !=(GamutTriangle lhObj, GamutTriangle rhObj)
        {
            return !(lhObj == rhObj);
        }
        public override bool Equals(object obj)
        {
            return (obj is GamutTriangle && (GamutTriangle)obj == this);
        }
        public override int GetHashCode()
        {
            // XOR of the vertex hashes ignores order, so triangles with permuted vertices share a
            // hash; equal triangles still hash equally.
            return this.Red.GetHashCode() ^ this.Green.GetHashCode() ^ this.Blue.GetHashCode();
        }

        double sign(PointD p1, PointD p2, PointD p3)
        {
            // Cross product of p1−p3 and p2−p3; its sign tells which side of the line through p2
            // and p3 the point p1 is on, and 0 means the three are collinear.
            return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
        }

        bool PointInTriangle(PointD pt, PointD v1, PointD v2, PointD v3)
        {
            //If None of the points are equal (Triangle is not a line), find out if the target is inside the triangle
            if (!(v1.X == v2.X && v1.Y == v2.Y) && 
                !(v3.X == v2.X && v3.Y == v2.Y) && 
                !(v3.X == v1.X && v3.Y == v1.Y))
            {
                // Reaching here only means no two vertices coincide; collinear but distinct
                // vertices still get the sign test.
                bool b1, b2, b3;

                b1 = sign(pt, v1, v2) < 0.0f;
                b2 = sign(pt, v2, v3) < 0.0f;
                b3 = sign(pt, v3, v1) < 0.0f;

                // Requiring all three results to agree accepts either vertex winding; a point
                // exactly on an edge gives false for that edge, so it is accepted only when the
                // other two are false as well.
                return ((b1 == b2) && (b2 == b3));
            }
            else
            {
                return false;
            }
        }
        public bool VerifyContainsWhite(PointD white)
        {
            return PointInTriangle(white, Red, Green, Blue);
        }
    }

}
