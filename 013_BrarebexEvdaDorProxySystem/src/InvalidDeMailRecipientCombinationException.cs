using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Asynchronous and synchronous recipients are not supported in the same message.
	/// </summary>
	[Serializable]
	public sealed class InvalidDeMailRecipientCombinationException : DeMailDeliveryException
	{
		/// <summary />
		public InvalidDeMailRecipientCombinationException(Brarebex.Net.EmailAddress sender, string message) 
			: base(sender, message)
		{
		}

		/// <summary />
		public InvalidDeMailRecipientCombinationException()
		{
		}

		/// <summary />
		public InvalidDeMailRecipientCombinationException(Brarebex.Net.EmailAddress sender, string message, Exception innerException) 
			: base(sender, message, innerException)
		{
		}

		/// <inheritdoc />
		private InvalidDeMailRecipientCombinationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
