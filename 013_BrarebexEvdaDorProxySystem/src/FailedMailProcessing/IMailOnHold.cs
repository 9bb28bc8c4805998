/*
 * Declares the contract for a single held mail: read-only envelope, timing, failure and category
 * data, plus asynchronous operations to retry, delete, read or replace its content, and read or
 * write metadata and status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Brarebex.Net;
using Brarebex.EvdaDor.MailsOnHold;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.StorageManagement;

namespace Brarebex.EvdaDor.ProxySystem.FailedMailProcessing
{
	public interface IMailOnHold
	{
		EmailAddress Sender { get; }

		EmailAddress Recipient { get; }

		string Id { get; }

		DateTime Created { get; }

		/// <summary>
		/// The attached files that are associated to the mail.
		/// </summary>
		IEnumerable<IBlobItem> AssociatedFiles { get; }

		/// <summary>
		/// The IP address of the SMTP client.
		/// </summary>
		IPAddress SenderHost { get; }

		/// <summary>
		/// The subject of the mail.
		/// </summary>
		string Subject { get; }

		string FailureReason { get; }

		string Status { get; }

		FailedMailProcessCategory Category { get; }

		DateTime? ExpirationDate { get; }
		Guid MailId { get; }
		IReadOnlyCollection<IMailOnHoldObserverJob> ObserverJobs { get; }

		Task RetryAsync(IMessageDeliveryService service);

		Task DeleteAsync(bool notifySender);

		Task<SmtpHeaderCollection> GetMailHeadersAsync();

		Task<Stream> GetMailStreamAsync();

		/// <summary>
		/// Content is replaced through a callback that receives the target stream and writes into
		/// it, not by passing in a finished stream.
		/// </summary>
		Task SetMailStreamAsync(Func<Stream, Task> serializeAction);

		T GetMetaDataOrDefault<T>(string id, Func<T> defaultValue = null);

		Task SetMetaDataAsync<T>(string id, T value);

	    /// <summary>
	    /// Status is set through the typed enum with an optional failure reason, while the Status
	    /// property exposes only a string.
	    /// </summary>
	    Task SetStatusAsync(MailOnHoldExecutionStatus status, string failureReason = null);
        MailOnHoldExecutionStatus GetStatus();
	}
}
