using System;
using System.Threading;

namespace Cal.CalIO
{
	/// <summary>
	/// Interface used as a parameter in processing commands that can send data to or later the underlying IOBroker
	/// </summary>
	public interface ICalCommand
	{
		/// <summary>
		/// Event to extend iterface
		/// </summary>
		event EventHandler CommandComplete;

		/// <summary>
		/// When true, the command is run from the start of a thread to allow continued UI rendering
		/// </summary>
		bool RunAsync { get; set; }

		/// <summary>
		/// Position of this command within a set of commands
		/// </summary>
		CalCommandOrderPosition IsLastCommand { get; set; }

		/// <summary>
		/// Type of command to perform CalCommandType
		/// </summary>
		CalCommandTypes CalCommandType { get; }

		/// <summary>
		/// Used internally to store state for the result if the command is running Async.
		/// </summary>
		ManualResetEvent WaitHandle { get; }

		/// <summary>
		/// Set internally to halt command processing
		/// </summary>
		bool WasCancled { get; }

		/// <summary>
		/// Raises the CommandComplete event
		/// </summary>
		void OnCommandComplete();
	}
}
