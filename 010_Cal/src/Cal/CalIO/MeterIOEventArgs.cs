/*
 * Event arguments that carry a single qualified name string for meter I/O events.
 */
using System;

namespace Cal.CalIO
{
	public class MeterIOEventArgs : EventArgs
	{
		public readonly string QualifiedName;

		public MeterIOEventArgs(string qualifiedName)
		{
			QualifiedName = qualifiedName;
		}
	}
}
