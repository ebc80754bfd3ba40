namespace Cal.CalIO
{
	/// <summary>
	/// Used to combine multile IIOCommandAction implmenetations into one command. Warning, 
	/// not every class is allowed to operate in a combo, some will be supported, other 
	/// will just fail.
	/// </summary>
	public class ComboIOCommand : IIOCommandAction
	{
		private IIOCommandAction[] myActions;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="actions">Actions to combine, warning, 
		/// not every class is allowed to operate in a combo, some will be supported, other 
		/// will just fail.</param>
		public ComboIOCommand(IIOCommandAction[] actions)
		{
			// The array is stored as given, so later changes to it by the caller are seen by this
			// command.
			myActions = actions;
		}

		/// <summary>
		/// Get/Set the array of IIOCommandAction's to be combined.
		/// </summary>
		public IIOCommandAction[] Actions
		{
			get { return myActions; }
			set { myActions = value; }
		}

		#region IIOCommandAction Members

		public IOCommandTypes CommandType
		{
			// The type stays ComboIO whatever the actions are; each action keeps its own type.
			get { return IOCommandTypes.ComboIO; }
		}

		#endregion
	}
}
