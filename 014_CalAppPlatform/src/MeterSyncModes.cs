namespace CalAppPlatform
{
	/// <summary>
	/// Defines leves of sync object operability.	
	/// </summary>
	public enum MeterSyncModes
	{
		/// <summary>
		/// Indicates that sync is off for the meter.
		/// </summary>
		Off,
		/// <summary>
		/// Indicates that sync is on for the meter.
		/// </summary>
		On,
		/// <summary>
		/// Indicates that sync code is automatically engaged.
		/// </summary>
		Auto,
		none = Off,
		NTSC,
		PAL
	}
}
