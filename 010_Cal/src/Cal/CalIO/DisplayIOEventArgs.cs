/*
 * Event argument types for display I/O: one carries a qualified name string, the other the
 * CalDisplay whose activation is requested.
 */
using System;

namespace Cal.CalIO
{
	internal class DisplayIOEventArgs : EventArgs
	{
		readonly internal string QualifiedName;
		internal DisplayIOEventArgs(string qualifiedName)
		{
			QualifiedName = qualifiedName;
		}
	}

	public class DisplayActivationRequestEventArgs : EventArgs
	{
		public CalDisplay Display { get; private set; }

		public DisplayActivationRequestEventArgs(CalDisplay display)
		{
			Display = display;
		}
	}
}
