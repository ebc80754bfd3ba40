/*
 * Fills in RGB values for target points by area-weighted interpolation over a triangulated mesh of
 * known sample vertices. Interpolate triangulates the inputs once, then for each target scans the
 * triangles for the first one that contains it (PointInTriangle with sign) and blends the three
 * corner values by sub-triangle areas from GetTriangleArea. Targets are changed in place through
 * ResetValues, and a target inside no triangle keeps its old values.
 */
namespace Cal.CalIO
{
	using global::LorneBex.ConvexHull;
	using System;
	using System.Linq;

	internal class NaturalNeighbor2D
	{
		private NaturalNeighbor2D()
		{
		}

		public static void Interpolate(Voronoi2DVertex[] inputVals, ref Voronoi2DVertex[] interpolatedPoints)
		{
			var mesh = VoronoiMesh.Create<Voronoi2DVertex, VoronoiCell>(inputVals);

			bool foundPoint;
			Tuple<Voronoi2DVertex, double> t1, t2, t3;
			double d1, d2, d3;

			foreach (Voronoi2DVertex point in interpolatedPoints)
			{
				foundPoint = false;
				foreach (VoronoiCell cell in mesh.Triangles)
				{
					if (cell.Vertices.Count() == 3 && PointInTriangle(new PointD(point.Position[0], point.Position[1]), cell.Vertices[0].Location, cell.Vertices[1].Location, cell.Vertices[2].Location))
					{
						// Each corner is weighted by the area of the sub-triangle opposite it, so
						// a nearer corner gets more weight; a target at the centroid gives three
						// equal areas and a plain average.
						t1 = new Tuple<Voronoi2DVertex, double>(cell.Vertices[0], GetTriangleArea(point.Location, cell.Vertices[1].Location, cell.Vertices[2].Location));
						t2 = new Tuple<Voronoi2DVertex, double>(cell.Vertices[1], GetTriangleArea(point.Location, cell.Vertices[0].Location, cell.Vertices[2].Location));
						t3 = new Tuple<Voronoi2DVertex, double>(cell.Vertices[2], GetTriangleArea(point.Location, cell.Vertices[1].Location, cell.Vertices[0].Location));

						//weight each vertex's value by its corresponding area accounted in the triangle formed by these 3 centers
						var areaAvailability = t1.Item2 + t2.Item2 + t3.Item2;
						d1 = t1.Item1.Values.Red * (t1.Item2 / areaAvailability) + t2.Item1.Values.Red * (t2.Item2 / areaAvailability) + t3.Item1.Values.Red * (t3.Item2 / areaAvailability);
						d2 = t1.Item1.Values.Green * (t1.Item2 / areaAvailability) + t2.Item1.Values.Green * (t2.Item2 / areaAvailability) + t3.Item1.Values.Green * (t3.Item2 / areaAvailability);
						d3 = t1.Item1.Values.Blue * (t1.Item2 / areaAvailability) + t2.Item1.Values.Blue * (t2.Item2 / areaAvailability) + t3.Item1.Values.Blue * (t3.Item2 / areaAvailability);

						point.ResetValues(d1, d2, d3);
						foundPoint = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Shoelace formula: sorting by X only reorders the terms and Abs drops the winding sign,
		/// e.g. (0,0),(2,0),(0,2) gives |-4|/2 = 2.
		/// </summary>
		static double GetTriangleArea(PointD p1, PointD p2, PointD p3)
		{
			var points = new PointD[] { p1, p2, p3 };
			points = points.OrderBy((point) => point.X).ToArray();

			var retVal = (points[0].X * (points[1].Y - points[2].Y) + points[1].X * (points[2].Y - points[0].Y) + points[2].X * (points[0].Y - points[1].Y)) / 2.0;
			retVal = Math.Abs(retVal);

			return retVal;
		}

		/// <summary>
		/// Cross product of p1-p3 and p2-p3; its sign tells which side of the line through p2 and
		/// p3 the point p1 lies on.
		/// </summary>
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
