using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
	/// <summary>
	/// Description of the perimeter of the gamut, using D sequence of colors
	/// </summary>
	public class GamutEdgeDescription
	{
		/// <summary>
		/// White sequence colorimetry
		/// </summary>
		public List<Tuple<short, XnYnZn_xy>> WhiteList { get; private set; }
		/// <summary>
		/// Red sequence colorimetry 
		/// </summary>
		public List<Tuple<short, XnYnZn_xy>> RedList { get; private set; }
		/// <summary>
		/// Green sequence colorimetry
		/// </summary>
		public List<Tuple<short, XnYnZn_xy>> GreenList { get; private set; }
		/// <summary>
		/// Blue sequence colorimetry
		/// </summary>
		public List<Tuple<short, XnYnZn_xy>> BlueList { get; private set; }

		/// <summary>
		/// White x as function of n
		/// </summary>
		internal LinearSpline White_x { get; private set; }
		/// <summary>
		/// White y as function of n
		/// </summary>
		internal LinearSpline White_y { get; private set; }

		/// <summary>
		/// Red x as function on n
		/// </summary>
		internal LinearSpline Red_x { get; private set; }
		/// <summary>
		/// Red y as function of n
		/// </summary>
		internal LinearSpline Red_y { get; private set; }

		/// <summary>
		/// Green x as function of n
		/// </summary>
		internal LinearSpline Green_x { get; private set; }
		/// <summary>
		/// Green y as function of n
		/// </summary>
		internal LinearSpline Green_y { get; private set; }

		/// <summary>
		/// Blue x as function of n
		/// </summary>
		internal LinearSpline Blue_x { get; private set; }
		/// <summary>
		/// Blue y as function of n
		/// </summary>
		internal LinearSpline Blue_y { get; private set; }

		/// <summary>
		/// White colorimetry measured at the Perc0_Bit drive level.
		/// </summary>
		public XnYnZn_xy MinPoint { get; private set; }

		public XnYnZn_xy RefPoint { get; private set; }

		public GamutEdgeDescription(
			List<Tuple<short, XnYnZn_xy>> whiteList, 
			List<Tuple<short, XnYnZn_xy>> redList, 
			List<Tuple<short, XnYnZn_xy>> greenList, 
			List<Tuple<short, XnYnZn_xy>> blueList, 
			TargetingInfo targetInfo)
		{			
			// Read before sorting, so with duplicate entries at Perc0_Bit the first one in the
			// caller's order wins. First throws InvalidOperationException if the white list has no
			// entry at that level.
			MinPoint = whiteList.First(point => point.Item1 == targetInfo.Perc0_Bit).Item2;

			// 1. Sort the list in bit order, just to be sure.
			redList = redList.OrderBy(point => point.Item1).ToList();
			// OrderBy is stable, so points with equal drive levels keep their input order.
			greenList = greenList.OrderBy(point => point.Item1).ToList();
			blueList = blueList.OrderBy(point => point.Item1).ToList();
			whiteList = whiteList.OrderBy(point => point.Item1).ToList();


			// 2. The data is not required to be monotonically decreasing.
			// This is something that lut based TVs break.

			WhiteList = whiteList;
			// These are new sorted lists built by ToList, so sorting never reorders the caller's
			// lists.
			RedList = redList;
			GreenList = greenList;
			BlueList = blueList;

			redList = DistinctYn(redList);
			greenList = DistinctYn(greenList);
			blueList = DistinctYn(blueList);
			whiteList = DistinctYn(whiteList);

			// 3. Interpolate and set interpolation functions
			Red_x = LinearSpline.Interpolate(redList.Select(point => point.Item2.Yn).ToArray(), redList.Select(point => point.Item2.x).ToArray());
			// Each spline is keyed on Yn, not on drive level, so x and y are looked up by
			// luminance. Each ramp needs at least two points, and of equal Yn values on one ramp
			// only the first in drive order is used.
			Red_y = LinearSpline.Interpolate(redList.Select(point => point.Item2.Yn).ToArray(), redList.Select(point => point.Item2.y).ToArray());

			Green_x = LinearSpline.Interpolate(greenList.Select(point => point.Item2.Yn).ToArray(), greenList.Select(point => point.Item2.x).ToArray());
			Green_y = LinearSpline.Interpolate(greenList.Select(point => point.Item2.Yn).ToArray(), greenList.Select(point => point.Item2.y).ToArray());

			Blue_x = LinearSpline.Interpolate(blueList.Select(point => point.Item2.Yn).ToArray(), blueList.Select(point => point.Item2.x).ToArray());
			Blue_y = LinearSpline.Interpolate(blueList.Select(point => point.Item2.Yn).ToArray(), blueList.Select(point => point.Item2.y).ToArray());

			// White uses the full ramp, including the Perc0_Bit point kept in MinPoint.
			White_x = LinearSpline.Interpolate(whiteList.Select(point => point.Item2.Yn).ToArray(), whiteList.Select(point => point.Item2.x).ToArray());
			White_y = LinearSpline.Interpolate(whiteList.Select(point => point.Item2.Yn).ToArray(), whiteList.Select(point => point.Item2.y).ToArray());
		}

		/// <summary>
		/// Returns true when Yn never decreases in drive order; equal neighbours pass. An empty
		/// list throws on the first index.
		/// </summary>
		private bool TestMonotonic(List<Tuple<short, XnYnZn_xy>> bitSorted)
		{
			double lastValue = bitSorted[0].Item2.Yn;
			var violatingBits = new List<short>();
			for (int i = 1; i < bitSorted.Count; i++)
			{
				// Stops at the first drop, so only whether the ramp is monotonic is reported, not
				// where it fails.
				if (lastValue > bitSorted[i].Item2.Yn)
				{
					return false;                    
				}
				lastValue = bitSorted[i].Item2.Yn;
			}

			return violatingBits.Count == 0;
		}

		private static List<Tuple<short, XnYnZn_xy>> DistinctYn(List<Tuple<short, XnYnZn_xy>> list)
		{
			return list.GroupBy(point => point.Item2.Yn).Select(group => group.First()).ToList();
		}
	}
}
