using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.Data.Installer
{
	/// <summary>
	/// The exception is thrown when creating a database fails.
	/// </summary>
	[Serializable]
	public sealed class DatabaseCreationFailedException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseCreationFailedException class.
		/// </summary>
		public DatabaseCreationFailedException() { }

		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseCreationFailedException class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public DatabaseCreationFailedException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseCreationFailedException class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public DatabaseCreationFailedException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the Brarebex.EvdaDor.Data.Installer.DatabaseCreationFailedException class.
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		private DatabaseCreationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
