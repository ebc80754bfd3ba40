/*
 * Wraps one 3D LUT entry as a 2D mesh vertex: the three grid indices and RGB values are kept,
 * while two caller-supplied selectors pick the X and Y used for triangulation. Position feeds the
 * mesh library through IVertex and Location feeds the geometry helpers, and both constructors set
 * them from the same pair. VoronoiCell closes the library's generic cell type over this vertex.
 */
namespace Cal.CalIO
{
	using global::LorneBex.ConvexHull;
	using System;

	internal class Voronoi2DVertex : IVertex
	{
		public RGB_Lut_Triplet Values
		{
			get;
			private set;
		}

		public double RedIndex
		{
			get;
			private set;
		}

		public double GreenIndex
		{
			get;
			private set;
		}

		public double BlueIndex
		{
			get;
			private set;
		}

		public PointD Location
		{
			get;
			private set;
		}

		public Voronoi2DVertex(I3D_LUT_Point point, Func<I3D_LUT_Point, double> xVal, Func<I3D_LUT_Point, double> yVal)
		{
			RedIndex = point.RedIndex;
			GreenIndex = point.GreenIndex;
			BlueIndex = point.BlueIndex;
			Values = new RGB_Lut_Triplet(point.RedValue, point.GreenValue, point.BlueValue);

			Position = new double[] { xVal(point), yVal(point) };
			Location = new PointD(Position[0], Position[1]);
		}

		/// <summary>
		/// Builds a target vertex with no measured values; the interpolators fill them in later
		/// through ResetValues.
		/// </summary>
		public Voronoi2DVertex(double redIndex, double greenIndex, double blueIndex, double x, double y)
		{
			RedIndex = redIndex;
			GreenIndex = greenIndex;
			BlueIndex = blueIndex;
			Values = new RGB_Lut_Triplet();

			Position = new double[] { x, y };
			Location = new PointD(Position[0], Position[1]);
		}

		public void ResetValues(double redVal, double greenVal, double blueVal)
		{
			Values = new RGB_Lut_Triplet(redVal, greenVal, blueVal);
		}

		public double[] Position
		{
			get;
			set;
		}

		/// <summary>
		/// Identifies the LUT grid entry by its indices alone, e.g. indices 1, 2, 3 give "1|2|3",
		/// whatever the 2D position.
		/// </summary>
		public string LocationKey
		{
			get { return RedIndex + "|" + GreenIndex + "|" + BlueIndex; }
		}

		/// <summary>
		/// The getter builds a new array on each call, so writing into it changes nothing; the
		/// setter reads only the first three elements.
		/// </summary>
		double[] IVertex.Values
		{
			get { return new double[] { Values.Red, Values.Green, Values.Blue }; }
			set { ResetValues(value[0], value[1], value[2]); }
		}

		public double Weight { get; set; } = double.NaN;

		public ulong ColorspaceIndex { get; set; }

		public System.Collections.Generic.List<object> Edges { get; } = new System.Collections.Generic.List<object>();

		public System.Collections.Generic.List<object> PerimeterEdges { get; } = new System.Collections.Generic.List<object>();

		public System.Collections.Generic.List<IVertex> Neighbors { get; } = new System.Collections.Generic.List<IVertex>();

		public System.Collections.Generic.List<MIPosition> VoronoiVertecies { get; } = new System.Collections.Generic.List<MIPosition>();

		/// <summary>
		/// The copy starts with fresh empty Edges, PerimeterEdges, Neighbors and VoronoiVertecies
		/// lists, since those are not carried over.
		/// </summary>
		public IVertex SimpleCopy()
		{
			var copy = new Voronoi2DVertex(RedIndex, GreenIndex, BlueIndex, Position[0], Position[1]);
			copy.ResetValues(Values.Red, Values.Green, Values.Blue);
			copy.Weight = Weight;
			copy.ColorspaceIndex = ColorspaceIndex;
			return copy;
		}
	}

	internal class VoronoiCell : TriangulationCell<Voronoi2DVertex, VoronoiCell>
	{
	}
}
