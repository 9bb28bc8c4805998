/*
 * Exception for a failure while processing a large-file attachment. It carries the affected
 * LargeFileInfo alongside the message and the inner exception.
 */
using System;

using Brarebex.EvdaDor.Portal;

namespace Portal.Code
{
	public class AttachmentProcessingException : Exception
	{
		public LargeFileInfo File { get; }

		public AttachmentProcessingException(LargeFileInfo file, string message, Exception innerException) : base(message, innerException)
		{
			File = file;
		}
	}
}
