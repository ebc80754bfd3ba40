/*
 * Event data carrying the single ChildWindowRequestType a window asks its host to perform.
 */
using System;

namespace CalMAN_Workflow
{
	public class ChildWindowRequestEventArgs : EventArgs
	{
		public readonly ChildWindowRequestType Request;

		public ChildWindowRequestEventArgs(ChildWindowRequestType request)
		{
			Request = request;
		}
	}

}
