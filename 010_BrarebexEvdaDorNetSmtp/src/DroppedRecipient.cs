using System;
using System.ComponentModel;
using JetBrains.Annotations;
using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A recipient that could not be delivered because of some reason.
	/// </summary>
	public sealed class DroppedRecipient : IEquatable<DroppedRecipient>
	{
		/// <summary>
		/// Gets the recipient that could not be delivered.
		/// </summary>
		public Recipient Recipient { get; }
		/// <summary>
		/// Gets the reason why the recipient could not be delivered.
		/// </summary>

		public DropReason Reason { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DroppedRecipient"/> class.
		/// </summary>
		/// <param name="recipient">The recipient, that was dropped.</param>
		/// <param name="reason">The reason, why the recipient was dropped.</param>
		public DroppedRecipient([NotNull] Recipient recipient, DropReason reason)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException(nameof(recipient));
			}

			// Rejects values outside the DropReason enum so later switches see only defined
			// reasons.
			if (!Enum<DropReason>.IsValid(reason, false))
			{
				throw new InvalidEnumArgumentException(nameof(reason), (int)reason, typeof(DropReason));
			}

			Recipient = recipient;
			Reason = reason;
		}

		/// <summary>
		/// Create a <see cref="RecipientStatus"/> for the current <see cref="DroppedRecipient"/>.
		/// </summary>
		/// <returns>An instance of <see cref="RecipientStatus"/>.</returns>
		public RecipientStatus ToPerRecipientStatus()
		{
			DeliveryStatus status;

			// Only CannotEncrypt and PutOnHold map to a delivery status; every other valid reason
			// throws here.
			switch (Reason)
			{
				case DropReason.CannotEncrypt:
					status = DeliveryStatus.CannotEncrypt;
					break;
				case DropReason.PutOnHold:
					status = DeliveryStatus.PutOnHold;
					break;
				default:
					throw new NotSupportedException($"The reson {Reason} is not supported.");
			}

			// Status is reported per address; a PutOnHold reason gets an empty message.
			return new RecipientStatus(Recipient.Address)
			{
				Status = status,
				StatusMessage = GetStatusMessage()
			};
		}

		private string GetStatusMessage()
		{
			if (Reason == DropReason.CannotEncrypt)
			{
				return "A mandatory encryption could not be performed.";
			}

			return string.Empty;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DroppedRecipient" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="DroppedRecipient" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the specified <see cref="DroppedRecipient" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(DroppedRecipient other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equality uses the recipient's own Equals plus the reason, matching GetHashCode.
			return Equals(Recipient, other.Recipient) &&
				   Reason == other.Reason;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj) || (obj is DroppedRecipient other && Equals(other));
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
		public override int GetHashCode()
		{
			unchecked
			{
				// 397 is an odd prime that spreads the recipient hash before the reason is mixed
				// in; unchecked lets the product wrap on overflow.
				return ((Recipient != null ? Recipient.GetHashCode() : 0) * 397) ^ (int)Reason;
			}
		}
	}
}
