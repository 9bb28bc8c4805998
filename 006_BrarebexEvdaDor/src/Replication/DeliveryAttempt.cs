/*
 * Holds the per-recipient outcome and the optional error of one SMTP delivery attempt as an
 * immutable value.
 */
using System.Collections.Generic;
using InfiniTec.Collection.Generic;
using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Represents an attempt to deliver a message using SMTP.
	/// </summary>
	public class DeliveryAttempt
	{
		/// <summary>
		/// Gets the list of recipients.
		/// </summary>
		public IEnumerable<RecipientStatus> PerRecipientStatus { get; }

		/// <summary>
		/// Gets the error occurred to the message, if any.
		/// </summary>
		public ExceptionDescription DeliverError { get; }

		public DeliveryAttempt(IEnumerable<RecipientStatus> perRecipientStatus, ExceptionDescription deliverError)
		{
			// The recipient sequence is passed through MaterializeOrEmpty before it is stored,
			// while the error is stored unchanged.
			PerRecipientStatus = perRecipientStatus.MaterializeOrEmpty();
			DeliverError = deliverError;
		}
	}
}
