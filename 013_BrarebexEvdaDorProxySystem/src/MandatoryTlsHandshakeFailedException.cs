using System.Net;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// An exception that is thrown when a mandantory TLS Handshake fails.
	/// </summary>
	[System.Serializable]
	public sealed class MandatoryTlsHandshakeFailedException : SmtpConnectionException
	{
		/// <summary>
		/// Creates a new instance of the <see cref="MandatoryTlsHandshakeFailedException" /> class.
		/// </summary>
		/// <param name="endPoint">The <see cref="IPEndPoint"/> the connection was made to.</param>
		/// <param name="message">The message to display.</param>
		/// <param name="innerException">The exception that caused the connection to fail.</param>
		public MandatoryTlsHandshakeFailedException(IPEndPoint endPoint, string message, System.Exception innerException = null) : base(endPoint, ConnectionSecurityDescription.Unsecure, message, innerException)
		{
		}

		/// <inheritdoc />
		private MandatoryTlsHandshakeFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
