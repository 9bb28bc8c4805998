using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// The exception that is thrown when a tag of a DKIM-Signature header has a value that cannot be read.
	/// </summary>
	[Serializable]
	[PublicAPI]
	public sealed class InvalidDkimHeaderValueException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidDkimHeaderValueException" /> class.
		/// </summary>
		/// <param name="message">The message of the exception.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public InvalidDkimHeaderValueException([CanBeNull] string message, [CanBeNull] Exception innerException) : base(message, innerException)
		{
		}

		private InvalidDkimHeaderValueException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
