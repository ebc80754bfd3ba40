namespace Cal.CalIO
{
	/// <summary>
	/// A single point inside a 3D LUT
	/// </summary>
	public interface I3D_LUT_Point
	{
		/// <summary>
		/// Linear LUT index together with the per-channel integer indices, fractional indices and
		/// output values.
		/// </summary>
		ulong LutspaceIndex { get; }
		ushort RedIndex { get; }
		ushort GreenIndex { get; }
		ushort BlueIndex { get; }
		double RedIndexDouble { get; }
		double GreenIndexDouble { get; }
		double BlueIndexDouble { get; }
		double RedValue { get; }
		double GreenValue { get; }
		double BlueValue { get; }
	}
}
