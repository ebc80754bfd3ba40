namespace Cal.CalIO
{
	using global::LorneBex.ConvexHull;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	//triangulation with extending to the closest vertices found. equalivant of how a triangulated surface would display in 3D
	static class TriangulatedInterpolation
	{
		/// <summary>
		/// Fills each point from its nearest measured neighbours: a blend of two points on an edge
		/// of the grid, otherwise an area-weighted blend of three of the four quadrant neighbours.
		/// </summary>
		public static void Interpolate(Voronoi2DVertex[] inputVals, ref Voronoi2DVertex[] interpolatedPoints)
		{
			Tuple<double, Voronoi2DVertex> ne, se, sw, nw;
			Voronoi2DVertex t1, t2, t3;
			double v1, v2, v3;

			foreach (Voronoi2DVertex point in interpolatedPoints)
			{
				//find closest 4 corners
				ne = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);
				se = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);
				sw = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);
				nw = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);

				// A quadrant with no candidate point leaves its Item2 null, and the comparisons
				// below then throw.
				Get_Nearest_Points(inputVals, point.Location.X, point.Location.Y, out ne, out se, out sw, out nw);

				//values can cannot be derived by triangulation on extreme X and Ys
				// average the data for extreme points
				if ((point.Location.Y == ne.Item2.Location.Y && point.Location.Y == nw.Item2.Location.Y))
				{//nw--ne horizontal
					Avg2Points(point, ne.Item2, nw.Item2); continue;
				}
				else if (point.Location.Y == se.Item2.Location.Y && point.Location.Y == sw.Item2.Location.Y)
				{//sw--se horizontal
					Avg2Points(point, se.Item2, sw.Item2); continue;
				}
				else if (point.Location.X == nw.Item2.Location.X && point.Location.X == sw.Item2.Location.X)
				{//nw--sw vertical
					Avg2Points(point, nw.Item2, sw.Item2); continue;
				}
				else if (point.Location.X == ne.Item2.Location.X && point.Location.X == se.Item2.Location.X)
				{//ne--se vertical
					Avg2Points(point, ne.Item2, se.Item2); continue;
				}

				//for inner points, pick the combination that creates the 3 closest center points to the target point
				//create traingles with weighted smallest area as the value for that point
				GetCenteredTriangle(point.Location, ne.Item2, se.Item2, sw.Item2, nw.Item2,
					out t1, out t2, out t3);

				// Each area is opposite its vertex, so t1 is weighted by area1, t2 by area2 and t3
				// by area3.
				var area1 = GetTriangleArea(point.Location, t2.Location, t3.Location);
				var area2 = GetTriangleArea(point.Location, t1.Location, t3.Location);
				var area3 = GetTriangleArea(point.Location, t1.Location, t2.Location);

				//weight each vertex's value by its corresponding area accounted in the triangle formed by these 3 centers
				var areaAvailability = area1 + area2 + area3;
				v1 = t1.Values.Red * (area1 / areaAvailability) + t2.Values.Red * (area2 / areaAvailability) + t3.Values.Red * (area3 / areaAvailability);
				v2 = t1.Values.Green * (area1 / areaAvailability) + t2.Values.Green * (area2 / areaAvailability) + t3.Values.Green * (area3 / areaAvailability);
				v3 = t1.Values.Blue * (area1 / areaAvailability) + t2.Values.Blue * (area2 / areaAvailability) + t3.Values.Blue * (area3 / areaAvailability);

				point.ResetValues(v1, v2, v3);
			}
		}

		//weight mean the 2 values based on distance from the 2 points
		static void Avg2Points(Voronoi2DVertex targetPoint, Voronoi2DVertex p1, Voronoi2DVertex p2)
		{
			var p1Dist = CalculateDistance(targetPoint.Location, p1.Location);
			var p2Dist = CalculateDistance(targetPoint.Location, p2.Location);

			var distSum = p1Dist + p2Dist;
			if (distSum == 0)
			{
				targetPoint.ResetValues(p1.Values.Red, p1.Values.Green, p1.Values.Blue);
				return;
			}

			var val1 = ((p1.Values.Red * (p2Dist / distSum)) + (p2.Values.Red * (p1Dist / distSum)));
			var val2 = ((p1.Values.Green * (p2Dist / distSum)) + (p2.Values.Green * (p1Dist / distSum)));
			var val3 = ((p1.Values.Blue * (p2Dist / distSum)) + (p2.Values.Blue * (p1Dist / distSum)));

			targetPoint.ResetValues(val1, val2, val3);
		}

		// to create the least error determine which traingles will created the smallest area containing the target point
		static void GetCenteredTriangle(PointD refrence, Voronoi2DVertex ne, Voronoi2DVertex se, Voronoi2DVertex sw, Voronoi2DVertex nw,
			out Voronoi2DVertex p1, out Voronoi2DVertex p2, out Voronoi2DVertex p3)
		{
			p1 = p2 = p3 = null;

			//ne--se--sw
			var distA = TriangleCenterDistance(refrence, ne.Location, se.Location, sw.Location);

			//se--sw--nw
			var distB = TriangleCenterDistance(refrence, se.Location, sw.Location, nw.Location);

			//sw--nw--ne
			var distC = TriangleCenterDistance(refrence, sw.Location, nw.Location, ne.Location);

			//nw--ne--se
			var distD = TriangleCenterDistance(refrence, nw.Location, ne.Location, se.Location);

			// On a tie the first triangle in order A, B, C, D is taken; the final throw is only
			// reached if a distance is NaN.
			var winningDist = Math.Min(distA, Math.Min(distB, Math.Min(distC, distD)));

			if (winningDist == distA)
			{
				p1 = ne;
				p2 = se;
				p3 = sw;
			}
			else if (winningDist == distB)
			{
				p1 = se;
				p2 = sw;
				p3 = nw;
			}
			else if (winningDist == distC)
			{
				p1 = sw;
				p2 = nw;
				p3 = ne;
			}
			else if (winningDist == distD)
			{
				p1 = nw;
				p2 = ne;
				p3 = se;
			}
			else
				throw new Exception();
		}

		//return dist from refrence point to the traingle formed by 3 points
		static double TriangleCenterDistance(PointD refrence, PointD p1, PointD p2, PointD p3)
		{
			// A triangle with two equal corners, such as when one point fills two quadrants,
			// scores MaxValue so it is never chosen over a real triangle.
			if (p1 == p2 || p2 == p3 || p3 == p1)
			{
				return double.MaxValue;
			}

			var center = TriangleCenter(p1, p2, p3);
			var dist = CalculateDistance(refrence.X, refrence.Y, center.X, center.Y);

			return dist;
		}

		static PointD TriangleCenter(PointD p1, PointD p2, PointD p3)
		{
			return new PointD((p1.X + p2.X + p3.X) / 3.0, (p1.Y + p2.Y + p3.Y) / 3.0);
		}

		// For a given x and y find closet 4 points 
		static void Get_Nearest_Points(IList<Voronoi2DVertex> pointList, double x, double y,
			out Tuple<double, Voronoi2DVertex> ne, out Tuple<double, Voronoi2DVertex> se, out Tuple<double, Voronoi2DVertex> sw, out Tuple<double, Voronoi2DVertex> nw)
		{
			ne = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);
			se = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);
			sw = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);
			nw = new Tuple<double, Voronoi2DVertex>(float.MaxValue, null);

			//find search dist limitation: if every quadrant point can be found then eliminate any point outside that radius to save time
			float maxDist = float.MaxValue;

			double dist; // Temporary variable

			foreach (Voronoi2DVertex index in pointList)
			{
				dist = CalculateDistance(x, y, index.Location.X, index.Location.Y);
				// maxDist is the farthest of the four current best distances; while any quadrant
				// is still empty it stays near float.MaxValue, so pruning only starts once all
				// four are found.
				if (dist <= maxDist)
				{
					if (dist < ne.Item1 && index.Location.X >= x && index.Location.Y >= y)
					{
						ne = new Tuple<double, Voronoi2DVertex>(dist, index);
						maxDist = GetFarthestPointDistance(ne, se, sw, nw);
					}
					if (dist < se.Item1 && index.Location.X >= x && index.Location.Y <= y)
					{
						se = new Tuple<double, Voronoi2DVertex>(dist, index);
						maxDist = GetFarthestPointDistance(ne, se, sw, nw);
					}
					if (dist < sw.Item1 && index.Location.X <= x && index.Location.Y <= y)
					{
						sw = new Tuple<double, Voronoi2DVertex>(dist, index);
						maxDist = GetFarthestPointDistance(ne, se, sw, nw);
					}
					if (dist < nw.Item1 && index.Location.X <= x && index.Location.Y >= y)
					{
						nw = new Tuple<double, Voronoi2DVertex>(dist, index);
						maxDist = GetFarthestPointDistance(ne, se, sw, nw);
					}
				}
			}
		}

		private static float GetFarthestPointDistance(Tuple<double, Voronoi2DVertex> ne, Tuple<double, Voronoi2DVertex> se, Tuple<double, Voronoi2DVertex> sw, Tuple<double, Voronoi2DVertex> nw)
		{
			// Cast to float to match maxDist; the empty-quadrant value float.MaxValue survives the
			// round trip unchanged.
			var farthest = (float)Math.Max(ne.Item1, Math.Max(se.Item1, Math.Max(sw.Item1, nw.Item1)));
			return farthest;
		}

		static double CalculateDistance(PointD p1, PointD p2)
		{
			var distance = CalculateDistance(p1.X, p1.Y, p2.X, p2.Y);
			return distance;
		}

		static double CalculateDistance(double x1, double y1, double x2, double y2)
		{
			var xDifferent = x1 - x2;
			var yDifferent = y1 - y2;

			var distance = Math.Sqrt(xDifferent * xDifferent + yDifferent * yDifferent);
			return distance;
		}

		static double GetTriangleArea(PointD p1, PointD p2, PointD p3)
		{
			var points = new PointD[] { p1, p2, p3 };
			points = points.OrderBy((point) => point.X).ToArray();

			var retVal = (points[0].X * (points[1].Y - points[2].Y) + points[1].X * (points[2].Y - points[0].Y) + points[2].X * (points[0].Y - points[1].Y)) / 2.0;
			retVal = Math.Abs(retVal);

			return retVal;
		}

		static double sign(PointD p1, PointD p2, PointD p3)
		{
			return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
		}

		static bool PointInTriangle(PointD pt, PointD v1, PointD v2, PointD v3)
		{
			var b1 = sign(pt, v1, v2) < 0.0;
			var b2 = sign(pt, v2, v3) < 0.0;
			var b3 = sign(pt, v3, v1) < 0.0;

			return b1 == b2 && b2 == b3;
		}
	}
}
