namespace Cal.CalIO
{
	/// <summary>
	/// Connection states of measuring hardware (meters, sources, displays).
	/// </summary>
	public static class MeasureHardware
	{
		public enum ConnectedStatus
		{
			ConnectionOk,
			NotConnected,
			NotLicensed,
			ActivationRequired,
		}
	}
}
