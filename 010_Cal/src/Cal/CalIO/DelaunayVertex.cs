using System;
using System.Runtime.InteropServices;

namespace Cal.CalIO
{
	/// <summary>
	/// Simply containers for Deluanay verticies, not designed for anything other that their use in calculation
	/// Contains hard coded inputs, and outputs of size 3.  If ever used in other than 3 dimensional color
	/// spaces, this value would have to be replaced.
	/// </summary>
	public struct DelaunayVertex
	{
		/// <summary>
		/// Indices betwen [0, 1]
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public double[] inputVals;

		/// <summary>
		/// C based index
		/// </summary>
		[MarshalAs(UnmanagedType.I4)]
		public int index;

		/// <summary>
		/// e.g. C: [1, 2, 4] = 1, M: [1, 2, 4] = 2, Y: [1, 2, 4] = 4 ...
		/// </summary>
		[MarshalAs(UnmanagedType.U8)]
		public ulong colorspaceIndex;

		/// <summary>
		/// Single color values for colorspace, e.g. LAB
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public double[] outputVals;

		/// <summary>
		/// Voronoi volume is used in K-D-Tree based interpolation weights.
		/// This is actually the voronoi volume of the vertex squared,
		/// as we don't need the root of that value - saving a calculation per vertex.
		/// </summary>
		[MarshalAs(UnmanagedType.R8)]
		public double voronoiVolume;

		/// <summary>
		/// Deep copy: the copy gets its own arrays, so editing one vertex's input or output values
		/// never alters the other. A default struct has null arrays, and copying one throws.
		/// </summary>
		public DelaunayVertex Copy()
		{
			DelaunayVertex newVertex = new DelaunayVertex
			{
				inputVals = new double[3],
				index = index,
				colorspaceIndex = colorspaceIndex,
				outputVals = new double[3],
				voronoiVolume = voronoiVolume
			};

			// CopyTo needs the source to fit in the three-element targets. A source array longer
			// than three throws rather than being cut short.
			inputVals.CopyTo(newVertex.inputVals, 0);
			outputVals.CopyTo(newVertex.outputVals, 0);

			return newVertex;
		}

		public override string ToString()
		{
			// Both arrays must hold at least three values. "0.####" keeps up to four decimals and
			// drops trailing zeros, so 0.123456 shows as "0.1235" and 1.0 shows as "1".
			return string.Format("iX: {0}, iY: {1}, iZ {2}, oX: {3}, oY: {4}, oZ: {5}", inputVals[0].ToString("0.####"),
				inputVals[1].ToString("0.####"), inputVals[2].ToString("0.####"), outputVals[0].ToString("0.####"),
				outputVals[1].ToString("0.####"), outputVals[2].ToString("0.####"));
		}
	}
}
