using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// The exception that is thrown when a message header has a value that cannot be parsed or encoded.
	/// </summary>
	[Serializable]
	[PublicAPI]
	public sealed class InvalidMessageHeaderException : MailParsingException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidMessageHeaderException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public InvalidMessageHeaderException([CanBeNull] string message) : base(message)
		{ }

		private InvalidMessageHeaderException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
