using System;
using System.Collections.Generic;
using InfiniTec.Collection.Generic;
using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The first record of a mail in the message track, written when the gateway role has
	/// received the mail and before it is delivered.
	/// </summary>
	public class InitialMessageTrackInfo
	{
		/// <summary>
		/// Gets the ID of the mail.
		/// </summary>
		public Guid MailId { get; }

		/// <summary>
		/// Gets the time the mail was received, in UTC.
		/// </summary>
		public DateTime ReceivedOn { get; }

		/// <summary>
		/// Gets the IP address of the client that delivered the mail.
		/// </summary>
		public string ClientAddress { get; }

		/// <summary>
		/// Gets the envelope sender; empty for bounces.
		/// </summary>
		public string Sender { get; }

		/// <summary>
		/// Gets the envelope recipients.
		/// </summary>
		public IEnumerable<string> Recipients { get; }

		public string Subject { get; }

		public string MessageId { get; }

		/// <summary>
		/// Gets the size of the mail, in bytes.
		/// </summary>
		public long Size { get; }

		public MailDirections Direction { get; }

		/// <summary>
		/// Gets whether the mail could be handled as requested, or was put on hold or could not be encrypted.
		/// </summary>
		public DeliveryStatus DeliveryStatus { get; }

		public InitialMessageTrackInfo(Guid mailId, DateTime receivedOn, string clientAddress, string sender, IEnumerable<string> recipients, string subject, string messageId, long size, MailDirections direction, DeliveryStatus deliveryStatus)
		{
			// The parameter names match the property names, so Json.NET can rebuild the object
			// through this constructor.
			MailId = mailId;
			ReceivedOn = receivedOn;
			ClientAddress = clientAddress;
			Sender = sender ?? string.Empty;
			Recipients = recipients.MaterializeOrEmpty();
			Subject = subject;
			MessageId = messageId;
			Size = size;
			Direction = direction;
			DeliveryStatus = deliveryStatus;
		}
	}
}
