using CalAppPlatform;

namespace Cal.CalIO {

	/// <summary>
	/// WARNING - Lattice point objects should not be confused with vertex objects.  
	/// Lattice point objects represent indices within a 3D LUT, along with the location
	/// of the lattice point when shell metric interpolation is being performed.
	/// This structure should only be used in combination with shell interpolation where a
	/// list of LatticeNeighbor objects will be assigned for each point.
	/// </summary>
	public class Simple3D_LUT_Point : I3D_LUT_Point {

		/// <summary>
		/// Gets the linear equivalent of this index.
		/// </summary>
		public ulong LutspaceIndex { get; private set; }

		/// <summary>
		/// Gets or sets the red index of this lattice point.
		/// </summary>
		public ushort RedIndex { get; private set; }

		/// <summary>
		/// Gets or sets the green index of this lattice point.
		/// </summary>
		public ushort GreenIndex { get; private set; }

		/// <summary>
		/// Gets or sets the blue index of this lattice point.
		/// </summary>
		public ushort BlueIndex { get; private set; }

		/// <summary>
		/// Gets the double value of the red index for interpolation purposes
		/// </summary>
		public double RedIndexDouble {
			get { return RedIndex; }
		}

		/// <summary>
		/// Gets the double value of the green index for interpolation purposes
		/// </summary>
		public double GreenIndexDouble {
			get { return GreenIndex; }
		}

		/// <summary>
		/// Gets the double value of the blue index for interpolation purposes
		/// </summary>
		public double BlueIndexDouble {
			get { return BlueIndex; }
		}

		/// <summary>
		/// Constructor for LatticePoint object.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="redVal"></param>
		/// <param name="greenVal"></param>
		/// <param name="blueVal"></param>
		public Simple3D_LUT_Point(ulong index, double redVal, double greenVal, double blueVal) {
			ushort redIndex, greenIndex, blueIndex;
			// Red, green and blue indices are all derived from the single linear index, so the two
			// always agree.
			Colorspace.DecodeIndexRGB(index, out redIndex, out greenIndex, out blueIndex);

			this.LutspaceIndex = index;
			this.RedIndex = redIndex;
			this.GreenIndex = greenIndex;
			this.BlueIndex = blueIndex;
			this.RedValue = redVal;
			this.GreenValue = greenVal;
			this.BlueValue = blueVal;
		}

		/// <summary>
		/// Values are set only by the constructor; this point type is never updated after creation.
		/// </summary>
		public double RedValue { get; private set; }

		public double GreenValue { get; private set; }

		public double BlueValue { get; private set; }
	}
}
