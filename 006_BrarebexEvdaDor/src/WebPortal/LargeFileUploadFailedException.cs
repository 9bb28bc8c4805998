using System;

namespace Brarebex.EvdaDor.WebPortal
{
	/// <summary>
	/// A file could not be uploaded to the web portal's large file storage.
	/// </summary>
	[Serializable]
	public class LargeFileUploadFailedException : Exception
	{
		public LargeFileUploadFailedException(string message)
			: base(message)
		{
		}

		public LargeFileUploadFailedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
