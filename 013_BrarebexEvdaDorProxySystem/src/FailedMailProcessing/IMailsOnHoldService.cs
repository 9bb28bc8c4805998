using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.MailsOnHold;
using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.EvdaDor.ProxySystem.FailedMailProcessing
{
	/// <summary>
	/// Defines a service that retains or forwards mails on hold on behalf of the proxy.
	/// </summary>
	public interface IMailsOnHoldService
	{
		/// <summary>
		/// Registers a set of specific observer implementations.
		/// </summary>
		/// <param name="observers">
		/// The array of observer implementations.
		/// </param>
		Task RegisterObserversAsync([NotNull] params IMailOnHoldObserver[] observers);

		/// <summary>
		/// Enumerates all mails on hold that match the specified predicate.
		/// </summary>
		/// <param name="predicate">
		/// The predicate that is applied to all items in mails on hold.
		/// </param>
		IEnumerable<IMailOnHold> Find(Func<IMailOnHold, bool> predicate);

		/// <summary>
		/// Tries to obtain a mail by it's id.
		/// </summary>
		/// <param name="id">
		/// The mail's id.
		/// </param>
		/// <param name="process">
		/// A wrapper around the requested mail.
		/// </param>
		/// <returns><c>true</c> when the mail was found, otherwise <c>false</c>.</returns>
		bool TryGet(string id, out IMailOnHold process);

		/// <summary>
		/// Moves a mail to the mail on hold queue.
		/// </summary>
		/// <param name="category">
		/// The category we discared the mail for.
		/// </param>
		/// <param name="recipients">
		/// The recipients of the discarded mail.
		/// </param>
		/// <param name="mail">
		/// The discarded <see cref="Mail"/>.
		/// </param>
		/// <param name="senderAddress">
		/// The sender's address.
		/// </param>
		/// <param name="remoteAddress">
		/// The remote host's IP address.
		/// </param>
		/// <param name="mailId">
		/// The id of the discarded mail.
		/// </param>
		/// <param name="connectionContext">Connection context of SMTP connection.</param>
		/// <param name="failureReason">
		/// A message describing the reason why the mail was discarded.
		/// </param>
		/// <param name="associatedFiles">
		/// A list of file metadata that are associated to the mail.
		/// </param>
		/// <param name="haveRulesBeenProcessed">
		/// Whether rules have been processed for the specified mail.
		/// </param>
		/// <param name="jobInfos">Contains all incomplete filter actions, that can only be performed after the mail has been delivered.</param>
		Task AddAsync(FailedMailProcessCategory category,
			IEnumerable<Recipient> recipients,
			Mail mail,
			EmailAddress senderAddress, IPAddress remoteAddress, Guid mailId,
			[CanBeNull] ConnectionContext connectionContext = null,
			string failureReason = null,
			IEnumerable<FileDescriptor> associatedFiles = null,
			bool haveRulesBeenProcessed = false,
		    IEnumerable<IMailOnHoldObserverJob> jobInfos = null,
			CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Moves a mail to the mail on hold queue.
		/// </summary>
		/// <param name="category">
		/// The category we discared the mail for.
		/// </param>
		/// <param name="recipients">
		/// The recipients of the discarded mail.
		/// </param>
		/// <param name="mailContent">
		/// The stream containing the content of the discarded mail.
		/// </param>
		/// <param name="senderAddress">
		/// The sender's address.
		/// </param>
		/// <param name="remoteAddress">
		/// The remote host's IP address.
		/// </param>
		/// <param name="mailId">
		/// The id of the discarded mail.
		/// </param>
		/// <param name="connectionContext">Connection context of SMTP connection.</param>
		/// <param name="failureReason">
		/// A message describing the reason why the mail was discarded.
		/// </param>
		/// <param name="associatedFiles">
		/// A list of file metadata that are associated to the mail.
		/// </param>
		/// <param name="haveRulesBeenProcessed">
		/// Whether rules have been processed for the specified mail.
		/// </param>
		/// <param name="jobInfos">Contains all incomplete filter actions, that can only be performed after the mail has been delivered.</param>
		Task AddAsync(FailedMailProcessCategory category,
			IEnumerable<Recipient> recipients,
			Stream mailContent,
			EmailAddress senderAddress, IPAddress remoteAddress, Guid mailId,
			[CanBeNull] ConnectionContext connectionContext = null,
			string failureReason = null,
			IEnumerable<FileDescriptor> associatedFiles = null,
			bool haveRulesBeenProcessed = false,
		    IEnumerable<IMailOnHoldObserverJob> jobInfos = null,
			CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Removes an item from the mail on hold queue.
		/// </summary>
		/// <param name="id">
		/// The mail's id.
		/// </param>
		/// <param name="notifySender">If <c>true</c> the sender of the mail will be notified that the mail was deleted.
		/// Sender notification can only succeed if the original sender is still able to receive mails.</param>
		Task RemoveAsync(string id, bool notifySender);

		/// <summary>
		/// Removes an item from mail on hold and retries the delivery.
		/// </summary>
		/// <param name="id">
		/// The mail's id.
		/// </param>
		Task RetryAsync(string id);

		/// <summary>
		/// Initializes the mail queue.
		/// </summary>
		Task InitializeAsync();

	    /// <summary>
	    /// Send a mail containing the specified mail on hold as .eml attachment.
	    /// </summary>
	    /// <param name="mailOnHold">The mail that sould be attached to the admin notification.</param>
	    /// <param name="ex">Add details of the error that occured.</param>
	    Task SendAdministrativeNotificationAsync(IMailOnHold mailOnHold, Exception ex = null);
    }
}
