using System;

namespace Cal.CalIO
{
	/// <summary>
	/// Set of nearest control points used in geometric interpolation.
	/// </summary>
	public class NearestControlPoints
	{
		// This set of types of control points exist as part of the geometric
		// interpolation equation.
		public Interpolation_LUT_Point W { get; private set; }
		public Interpolation_LUT_Point K { get; private set; }
		public Interpolation_LUT_Point R { get; private set; }
		public Interpolation_LUT_Point G { get; private set; }
		public Interpolation_LUT_Point B { get; private set; }
		public Interpolation_LUT_Point C { get; private set; }
		public Interpolation_LUT_Point M { get; private set; }
		public Interpolation_LUT_Point Y { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="w">White point</param>
		/// <param name="k">Black/Gray point</param>
		/// <param name="r">Primary color (Red) point</param>
		/// <param name="g">Primary color (Green) point</param>
		/// <param name="b">Primary color (Blue) point</param>
		/// <param name="c">Primary color (Cyan) point</param>
		/// <param name="m">Primary color (Magenta) point</param>
		/// <param name="y">Primary color (Yellow) point</param>
		public NearestControlPoints(Interpolation_LUT_Point w, Interpolation_LUT_Point k, Interpolation_LUT_Point r,
			Interpolation_LUT_Point g, Interpolation_LUT_Point b, Interpolation_LUT_Point c, Interpolation_LUT_Point m,
			Interpolation_LUT_Point y)
		{
			// The points are stored as given, with no null check. They can only be set here, so
			// equality and hash inputs stay fixed after construction.
			W = w;
			K = k;
			R = r;
			G = g;
			B = b;
			C = c;
			M = m;
			Y = y;
		}

		#region Object Overrides
		/// <summary>
		/// Two sets are equal when all eight points match by the points' own != operator. The casts
		/// to object avoid calling this operator again while testing for null.
		/// </summary>
		public static bool operator ==(NearestControlPoints lhObj, NearestControlPoints rhObj)
		{
			// If either is null, they are equal only when both are null
			if (((object)lhObj == null) || ((object)rhObj == null))
				return (object)lhObj == (object)rhObj;

			// Compare structs
			if (lhObj.W != rhObj.W)
				return false;
			if (lhObj.K != rhObj.K)
				return false;
			if (lhObj.R != rhObj.R)
				return false;
			if (lhObj.G != rhObj.G)
				return false;
			if (lhObj.B != rhObj.B)
				return false;
			if (lhObj.C != rhObj.C)
				return false;
			if (lhObj.M != rhObj.M)
				return false;
			if (lhObj.Y != rhObj.Y)
				return false;

			// if we've made it this far without returning false, we've got a match
			return true;
		}

		/// <summary>
		/// Defined as the exact negation of ==, so the two operators can never disagree.
		/// </summary>
		public static bool operator !=(NearestControlPoints lhObj, NearestControlPoints rhObj)
		{
			return !(lhObj == rhObj);
		}

		/// <summary>
		/// XOR ignores the order of the points, and two points with the same hash cancel each other
		/// out. Any null point throws here.
		/// </summary>
		public override int GetHashCode()
		{
			return W.GetHashCode() ^
				   K.GetHashCode() ^
				   R.GetHashCode() ^
				   G.GetHashCode() ^
				   B.GetHashCode() ^
				   C.GetHashCode() ^
				   M.GetHashCode() ^
				   Y.GetHashCode();
		}

		/// <summary>
		/// This compares by reference, not by the eight points that == compares.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Need to override this method so compiler doesn't complain, and so inheriting
			// classes can call this class' implementation if need be.
			return base.Equals(obj);
		}
		#endregion Object Overrides
	}
}
