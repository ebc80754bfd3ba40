namespace Cal.CalIO
{
	/// <summary>
	/// State of a hardware device
	/// </summary>
	internal interface ICalHardware
	{
		/// <summary>
		/// Licence, connection and activation state of the device.
		/// </summary>
		bool IsLicensed { get; }
		bool IsConnected { get; }
		bool RequiresActivation { get; }
	}

	/// <summary>
	/// Command that performs a fixed number of reads
	/// </summary>
	public interface IFixedReadCommand
	{
		/// <summary>
		/// Reads left; implementations decrement this.
		/// </summary>
		int ReadsRemaing { get; set; }
	}

	/// <summary>
	/// Stops listening to event sources
	/// </summary>
	public interface IClearListen
	{
		/// <summary>
		/// Detaches the event handlers so the object is no longer held by its sources.
		/// </summary>
		void ClearListen();
	}
}
