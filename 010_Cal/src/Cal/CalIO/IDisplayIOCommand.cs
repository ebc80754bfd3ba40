namespace Cal.CalIO
{
	/// <summary>
	/// This type of IOCommand is used to generate contextually specific state for use by the IOContext when a display command processes and completes.  It currently has only a single method:  and Execute()
	/// </summary>
	public interface IDisplayIOCommand
	{
		/// <summary>
		/// Runs the command against the given display.
		/// </summary>
		void Execute(CalDisplay myDisplay);

		/// <summary>
		/// Lets the caller decide whether to run the command off the UI thread.
		/// </summary>
		bool IsLongRunning { get; }
	}

	/// <summary>
	/// A member cotaining a display IO command.  Currently only four implementations of this interface exist: GammaResponseCommand, VersionCommand, TriadCommand, and CheckPatternCommand.
	/// </summary>
	internal interface IDisplayLevelCommand
	{
		/// <summary>
		/// A string to display in the UI indicating the current level that is measured.
		/// </summary>
		string LevelLabel { get; }
		/// <summary>
		/// An int indicating the system presentable level measured - normally 8 bit and 0 to 255
		/// </summary>
		int Level { get; }
	}
}
