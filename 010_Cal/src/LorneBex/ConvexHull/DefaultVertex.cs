using System;
using System.Collections.Generic;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// A plain vertex of any dimension.
    /// </summary>
    public class DefaultVertex : IVertex
    {
        private double[] _Position;
        private readonly List<object> _Edges = new List<object>();
        private readonly List<object> _PerimeterEdges = new List<object>();
        private readonly List<IVertex> _Neighbors = new List<IVertex>();
        private readonly List<MIPosition> _VoronoiVertecies = new List<MIPosition>();

        /// <summary>
        /// The key is taken from the first position set and kept when the position moves (jitter).
        /// </summary>
        public double[] Position
        {
            get { return _Position; }
            set
            {
                _Position = value;
                if (LocationKey == null && value != null)
                    LocationKey = string.Join("|", value);
            }
        }

        public string LocationKey { get; private set; }

        public double[] Values { get; set; }

        public double Weight { get; set; } = double.NaN;

        public ulong ColorspaceIndex { get; set; }

        public List<object> Edges { get { return _Edges; } }

        public List<object> PerimeterEdges { get { return _PerimeterEdges; } }

        public List<IVertex> Neighbors { get { return _Neighbors; } }

        public List<MIPosition> VoronoiVertecies { get { return _VoronoiVertecies; } }

        public IVertex SimpleCopy()
        {
            var copy = new DefaultVertex();
            copy.LocationKey = LocationKey;
            copy.Position = Position == null ? null : (double[])Position.Clone();
            copy.Values = Values == null ? null : (double[])Values.Clone();
            copy.Weight = Weight;
            copy.ColorspaceIndex = ColorspaceIndex;
            return copy;
        }

        public override string ToString()
        {
            return Position == null ? "" : string.Join(", ", Position);
        }
    }
}
