namespace Cal.CalIO
{
	/// <summary>
	/// A compared cube node written to a CSV log
	/// </summary>
	public interface ICSV_Log_CompareNode
	{
		/// <summary>
		/// The t-prefixed members are target RGB values and the m-prefixed members are measured RGB
		/// values.
		/// </summary>
		ushort RedIndex { get; }
		ushort GreenIndex { get; }
		ushort BlueIndex { get; }
		DeltaEs ErrorInfo { get; }
		XnYnZn_xy TargetXnYnZn { get; }
		XnYnZn_xy InterpXnYnZn { get; }
		ulong NodeIndex { get; }
		double tRed { get; }
		double tGreen { get; }
		double tBlue { get; }
		double mRed { get; }
		double mGreen { get; }
		double mBlue { get; }
	}
}
