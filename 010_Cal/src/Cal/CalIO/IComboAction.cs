namespace Cal.CalIO
{
	/// <summary>
	/// Combination operations to use an existing meter to preform multiple functions in a single sequecnce.  For example perform a delay optimization give an existing HW meter reading.
	/// </summary>
	public enum ComboActionTypes
	{
		/// <summary>
		/// Delay optimization to vary settle delay for 400ms until two identifical readings are made. To get exactly 400, use the next highest, and common, 5 multiple (e.g. 5, 10, 25, 50).
		/// </summary>
		PatternDelayOptimization,
	}

	/// <summary>
	/// An I/O extending action that can be added to perform actions in a command sequence.  Typically simply provides an extra property for processing by the context after a successful operation.
	/// </summary>
	public interface IComboAction : IIOCommandAction
	{
		/// <summary>
		/// The specific action to perform.  see <see cref="ComboActionTypes"/>.
		/// </summary>
		ComboActionTypes ComboActionType { get; }
	}
}
