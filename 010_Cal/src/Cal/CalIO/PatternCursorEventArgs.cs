using System;

namespace Cal.CalIO
{
	/// <summary>
	/// Raised by a data set when its pattern cursor moves.
	/// </summary>
	public class PatternCursorEventArgs : EventArgs
	{
		public PatternCursorEventArgs(int cursorPosition)
		{
			CursorPosition = cursorPosition;
		}

		public int CursorPosition { get; private set; }
	}
}
