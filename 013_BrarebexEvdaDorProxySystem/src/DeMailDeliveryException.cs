using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A mail could not be delivered over De-Mail; the sender of the mail survives serialization.
	/// </summary>
	[Serializable]
	public class DeMailDeliveryException : Exception
	{
		/// <summary>
		/// Gets the sender of the mail that could not be delivered.
		/// </summary>
		[CanBeNull]
		public EmailAddress Sender { get; }

		/// <summary>
		/// Leaves Sender null.
		/// </summary>
		public DeMailDeliveryException()
		{
		}

		public DeMailDeliveryException(EmailAddress sender, string message)
			: base(message)
		{
			Sender = sender;
		}

		public DeMailDeliveryException(EmailAddress sender, string message, Exception innerException)
			: base(message, innerException)
		{
			Sender = sender;
		}

		protected DeMailDeliveryException([NotNull] SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData.
			Sender = (EmailAddress)info.GetValue("Sender", typeof(EmailAddress));
		}

		public override void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Sender", Sender, typeof(EmailAddress));
		}
	}
}
