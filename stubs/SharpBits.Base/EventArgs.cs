// Stand-in for SharpBits.Base (BITS COM wrapper): event arguments of jobs and the manager.
using System;

namespace SharpBits.Base
{
	public class JobNotificationEventArgs : EventArgs
	{
	}

	public class ErrorNotificationEventArgs : JobNotificationEventArgs
	{
		internal ErrorNotificationEventArgs(BitsError error)
		{
			Error = error;
		}

		public BitsError Error { get; }
	}

	public class BitsInterfaceNotificationEventArgs : EventArgs
	{
		internal BitsInterfaceNotificationEventArgs(BitsJob job, string message)
		{
			Job = job;
			Message = message;
		}

		public BitsJob Job { get; }

		public string Message { get; }
	}
}
