using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// An exception that is thrown when the maximum number of recipients in an SMTP transaction
	/// is exceeded.
	/// </summary>
	public class MaxNumberOfRecipientsExceededException : SmtpParserException
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="MaxNumberOfRecipientsExceededException" /> class.
		/// </summary>
		public MaxNumberOfRecipientsExceededException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="MaxNumberOfRecipientsExceededException" /> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public MaxNumberOfRecipientsExceededException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="MaxNumberOfRecipientsExceededException" /> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public MaxNumberOfRecipientsExceededException(string message, Exception innerException) :
			base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MaxNumberOfRecipientsExceededException" />
		/// class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public MaxNumberOfRecipientsExceededException(
			SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// The client is answered with the too-many-recipients reply for this error, so it learns
		/// the limit was hit within this mail transaction.
		/// </summary>
		internal override SmtpReply SmtpReply => SmtpReply.TooManyRecipients;
		/// <summary>
		/// This error always reports false here, so exceeding the recipient limit never asks for
		/// the connection to be tarpitted.
		/// </summary>
		internal override bool TarpitConnection => false;
	}
}
