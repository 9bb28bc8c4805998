using System;
using System.Runtime.Serialization;

using Brarebex.Net;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// An empty sender is not supported by the De-Mail delivery protocol.
	/// </summary>
	[Serializable]
	public sealed class EmptySenderNotSupportedForDeMailException : DeMailDeliveryException
	{
		/// <summary />
		public EmptySenderNotSupportedForDeMailException()
		{
		}

		/// <summary />
		public EmptySenderNotSupportedForDeMailException(EmailAddress sender, string message) 
			: base(sender, message)
		{
		}

		/// <summary />
		public EmptySenderNotSupportedForDeMailException(EmailAddress sender, string message, Exception innerException) 
			: base(sender, message, innerException)
		{
		}

		/// <inheritdoc />
		private EmptySenderNotSupportedForDeMailException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
