using System;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.ProxySystem;

namespace Brarebex.EvdaDor
{
	/// <summary>
	/// The delivery status of one recipient of a mail.
	/// </summary>
	[Serializable]
	public sealed class RecipientStatus
	{
		/// <summary>
		/// Gets the recipient the status is reported for.
		/// </summary>
		[NotNull]
		public Recipient Recipient { get; }

		/// <summary>
		/// Gets or sets the delivery status of the recipient.
		/// </summary>
		public DeliveryStatus Status { get; set; }

		/// <summary>
		/// Gets or sets a text describing the status; may be empty.
		/// </summary>
		[CanBeNull]
		public string StatusMessage { get; set; }

		/// <summary>
		/// Gets or sets the last reply the remote server sent for this recipient; <c>null</c> if none was received.
		/// </summary>
		[CanBeNull]
		public SmtpReply LastReply { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RecipientStatus"/> class for a recipient address.
		/// </summary>
		/// <param name="address">The address of the recipient.</param>
		public RecipientStatus([NotNull] EmailAddress address)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			Recipient = new Recipient(address);
		}

		/// <summary>
		/// Creates a copy of this status; the reply is shared, since it is not changed after it was received.
		/// </summary>
		[NotNull]
		public RecipientStatus Clone()
		{
			return new RecipientStatus(Recipient.Address)
			{
				Status = Status,
				StatusMessage = StatusMessage,
				LastReply = LastReply
			};
		}
	}
}
