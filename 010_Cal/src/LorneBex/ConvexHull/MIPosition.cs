using System;
using System.Linq;

namespace LorneBex.ConvexHull
{
    /// <summary>
    /// A position (Voronoi region corner); two positions are equal when every coordinate is equal
    /// within Constants.PlaneDistanceTolerance.
    /// </summary>
    public class MIPosition : IEquatable<MIPosition>
    {
        public MIPosition(double[] location)
        {
            Location = location.ToArray();
        }

        public double[] Location { get; private set; }

        public bool Equals(MIPosition other)
        {
            if (other == null || other.Location.Length != Location.Length)
                return false;
            for (int i = 0; i < Location.Length; i++)
            {
                if (Math.Abs(Location[i] - other.Location[i]) > Constants.PlaneDistanceTolerance)
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MIPosition);
        }

        /// <summary>
        /// Coarse grid hash, so positions equal within the tolerance mostly share a bucket.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (double d in Location)
                hash = hash * 31 + Math.Round(d, 5).GetHashCode();
            return hash;
        }
    }
}
