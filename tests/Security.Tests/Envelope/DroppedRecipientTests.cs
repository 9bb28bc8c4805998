/*
 * Checks that dropped recipients become one delivery status each, and that
 * RecipientStatusCollection indexes statuses by recipient, refuses a second status for the same
 * recipient, and clones them deeply.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.ProxySystem;
using Brarebex.Net;
using Xunit;

namespace Security.Tests.Envelope
{
	public class DroppedRecipientTests
	{
		/// <summary>
		/// Short helper that wraps an address string in a Recipient.
		/// </summary>
		private static Recipient R(string address) => new Recipient(new EmailAddress(address));

		[Fact]
		public void DroppedRecipients_BecomeOneStatusPerRecipient()
		{
			var dropped = new[]
			{
				new DroppedRecipient(R("a@example.com"), DropReason.CannotEncrypt),
				new DroppedRecipient(R("b@example.com"), DropReason.PutOnHold)
			};

			var statuses = new RecipientStatusCollection(dropped.Select(d => d.ToPerRecipientStatus()));

			Assert.Equal(DeliveryStatus.CannotEncrypt, statuses[R("A@example.com")].Status);
			Assert.False(string.IsNullOrEmpty(statuses[R("a@example.com")].StatusMessage));
			Assert.Equal(DeliveryStatus.PutOnHold, statuses[R("b@example.com")].Status);
			// A second status for the same recipient is refused.
			Assert.ThrowsAny<ArgumentException>(() => statuses.Add(dropped[0].ToPerRecipientStatus()));

			// Changing a status in the clone leaves the original's status as it was, so the clone
			// holds its own status objects.
			RecipientStatusCollection clone = statuses.Clone();
			clone[R("a@example.com")].Status = DeliveryStatus.None;
			Assert.Equal(DeliveryStatus.CannotEncrypt, statuses[R("a@example.com")].Status);
		}

		[Theory]
		[InlineData(DropReason.None, typeof(NotSupportedException))]
		[InlineData((DropReason)7, typeof(InvalidEnumArgumentException))]
		public void ReasonWithoutDeliveryStatus_IsRefused(DropReason reason, Type exception)
		{
			// DropReason.None has no delivery status and gives NotSupportedException. A value cast
			// from 7 is expected to give InvalidEnumArgumentException.
			Assert.Throws(exception, () => new DroppedRecipient(R("a@example.com"), reason).ToPerRecipientStatus());
		}
	}
}
