namespace CalAppPlatform
{
	using System;

	/// <summary>
	/// Class with infromation to be passed in various events.
	/// </summary>
	public class DllErrorEventArgs : EventArgs
	{
		private int myErrorValue;

		/// <summary>
		/// Carries the raw error number; GetErrorDescription turns it into text.
		/// </summary>
		public DllErrorEventArgs(int errorValue)
		{
			this.myErrorValue = errorValue;
		}

		/// <summary>
		/// Gets the error encountered.
		/// </summary>
		public int ErrorValue
		{
			get
			{
				return this.myErrorValue;
			}
		}
	}

	/// <summary>
	/// Represents the method that will handle event triggered due to an error condition.
	/// </summary>
	public delegate void DllErrorEventHandler(object sender, DllErrorEventArgs e);
}
