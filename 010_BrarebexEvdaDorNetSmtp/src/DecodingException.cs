using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// The exception that is thrown when the transfer encoded content of a mail cannot be decoded.
	/// </summary>
	[Serializable]
	[PublicAPI]
	public class DecodingException : MailParsingException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DecodingException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public DecodingException([CanBeNull] string message) : base(message)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="DecodingException"/> class with a specified error message and the exception that caused it.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of this exception.</param>
		public DecodingException([CanBeNull] string message, [CanBeNull] Exception innerException) : base(message, innerException)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="DecodingException"/> class with serialized data.
		/// </summary>
		protected DecodingException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
