/*
 * Turns colour-space nodes into 2D vertices for a triangulation library. CubeSide takes each
 * INN_Node in Points, reads its XnYnZn values through the signal direction, and passes the
 * resulting Point3D to two caller-supplied functions to get a planar X and Y. PointD_INNode
 * carries that 2D point, the original 3D point and the source node as an IVertex. It defines
 * equality and hashing on X and Y alone. INNode_Cell closes the generic TriangulationCell over
 * this vertex type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using CalAppPlatform;
using Cal.CalIO;
using LorneBex.ConvexHull;


namespace Cal.CalIO
{
    public class CubeSide
    {
        public string Name;

        /// <summary>
        /// Get2DList calls this with each node's 3D point to get the vertex X coordinate; UD_Value
        /// gives the Y coordinate the same way.
        /// </summary>
        public Func<Point3D, double> LR_Value;

        public Func<Point3D, double> UD_Value;

        public bool IsWhiteSide;


        /// <summary>
        /// The field is readonly, but the list contents are not; Get2DList reads whatever nodes it
        /// holds at the time of the call.
        /// </summary>
        public readonly List<INN_Node> Points = new List<INN_Node>();

        /// <summary>
        /// Returns one vertex per entry in Points, in the same order, so an empty Points gives an
        /// empty list.
        /// </summary>
        private List<PointD_INNode> Get2DList()
        {
            Points.Select(poit => poit.SignalIndex).Distinct().ToList();
            var result = new List<PointD_INNode>();

            foreach (INN_Node itm in this.Points)
            {
                var values = itm.GetValues(ColorspaceLUT_LookUpSpace.XnYnZn, ColorspaceLUT_IndexDirection.ViaSignal);
                var _3DPoint = new Point3D(values.Item1, values.Item2, values.Item3);


                var _2DItm = new PointD_INNode(
                    LR_Value(_3DPoint),
                  UD_Value(_3DPoint),
                  _3DPoint,
                  itm
                  );

                result.Add(_2DItm);
            }

            return result;
        }

    }




    /// <summary>
    /// Has no members of its own; it only fixes the vertex and cell type arguments of
    /// TriangulationCell.
    /// </summary>
    public class INNode_Cell : TriangulationCell<PointD_INNode, INNode_Cell>
    {


    }

    public class PointD_INNode : IVertex
    {

        public PointD Point;

        public Point3D OrignalPoint;

        /// <summary>
        /// This array is reused: the Position getter rewrites it from X and Y and returns the same
        /// instance each time.
        /// </summary>
        private double[] _Position;
        #region IVertex
        /// <summary>
        /// This property represents the index into the original gamut data. 
        /// </summary>
        public ulong ColorspaceIndex { get; set; }
        public double X
        {
            get { return Point.X; }
            set { Point.X = value; }
        }
        public double Y
        {
            get => Point.Y;
            set => Point.Y = value;
        }

        public INN_Node Node { get; set; }

        private List<object> _Edges = new List<object>();
        private List<object> _PerimeterEdges = new List<object>();
        private List<IVertex> _Neighbors = new List<IVertex>();
        private List<MIPosition> _VoronoiVertecies = new List<MIPosition>();

        /// <summary>
        /// LocationKey is set only here, from the constructor's x and y, so (0.5, 2) gives "0.5|2".
        /// Later changes to X, Y or Position leave it unchanged.
        /// </summary>
        public PointD_INNode(double x, double y, Point3D point3D,  INN_Node node)
        {
            this.Point = new PointD(x, y);
            this.Node = node;
            this.OrignalPoint = point3D;
            this._Position = new double[2] { x, y };
            if (this.LocationKey == null && _Position != null)
            {
                LocationKey = string.Join("|", _Position);
            }
        }
        /// <summary>
        /// Two vertices are equal when X and Y match exactly, even if they wrap different nodes or
        /// 3D points. Two nulls compare equal, and null against non-null is unequal.
        /// </summary>
        public static bool operator ==(PointD_INNode lhObj, PointD_INNode rhObj)
        {
            if (lhObj is null || rhObj is null)
            {
                return lhObj is null && rhObj is null;
            }
            if (lhObj.X == rhObj.X && lhObj.Y == rhObj.Y)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(PointD_INNode lhObj, PointD_INNode rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override bool Equals(object obj)
        {
            return obj is PointD_INNode && this == (PointD_INNode)obj;
        }
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }
        public double[] Position
        {
            get
            {
                _Position[0] = X;
                _Position[1] = Y;
                return _Position;
            }
            // The first two elements of the array become X and Y, and any extra elements are
            // ignored. A null array throws ArgumentNullException, and an array shorter than two
            // throws ArgumentOutOfRangeException.
            set
            {
                this._Position = value;
                if (value != null)
                {
                    if (value.Length >= 2)
                    {
                        this.X = value[0];
                        this.Y = value[1];
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("value", "value must be of length 2.");
                    }
                }
                else
                {
                    throw new ArgumentNullException("value");
                }
            }
        }
        public string LocationKey
        {
            get;
            private set;
        }


        public double[] Values { get; set; }
        public List<object> Edges
        {
            get
            {
                return _Edges;
            }
        }

        public List<object> PerimeterEdges
        {
            get
            {
                return _PerimeterEdges;
            }
        }

        public List<IVertex> Neighbors
        {
            get
            {
                return _Neighbors;
            }
        }

        public List<MIPosition> VoronoiVertecies
        {
            get
            {
                return _VoronoiVertecies;
            }
        }

        #endregion
        public double Weight { get ; set ; }

        /// <summary>
        /// The copy shares OrignalPoint and Node with this vertex, but it gets its own Position and
        /// Values arrays. Its Edges, PerimeterEdges, Neighbors and VoronoiVertecies lists start
        /// empty.
        /// </summary>
        public IVertex SimpleCopy()
        {

            PointD_INNode returnValue = new PointD_INNode(X, Y, this.OrignalPoint, this.Node);
            if (Position != null)
            {
                double[] position = new double[Position.Length];
                Position.CopyTo(position, 0);
                returnValue.Position = position;
            }
            if (Values != null)
            {
                double[] values = new double[Values.Length];
                Values.CopyTo(values, 0);
                returnValue.Values = values;
            }
            returnValue.Weight = Weight;
            returnValue.ColorspaceIndex = this.ColorspaceIndex;
            return returnValue;
            
        }



    }
}
