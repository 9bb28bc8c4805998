using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.Data.Installer
{
	/// <summary>
	/// The exception is thrown when deleting a database fails.
	/// </summary>
	[Serializable]
	public sealed class DatabaseDeletionFailedException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseDeletionFailedException class.
		/// </summary>
		public DatabaseDeletionFailedException() { }

		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseDeletionFailedException class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public DatabaseDeletionFailedException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseDeletionFailedException class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public DatabaseDeletionFailedException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseDeletionFailedException class.
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		private DatabaseDeletionFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
