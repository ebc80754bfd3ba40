namespace Cal.CalIO
{
	/// <summary>
	/// EventHandler style delegate with void return value
	/// and void parameter list.
	/// </summary>
	public delegate void VoidDelegate();
}
