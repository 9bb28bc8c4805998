/*
 * Declares a pluggable observer that is initialized with a trace and then asynchronously processes
 * a batch of held mails with the sender and connection context, returning a mail sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.ProxySystem.FailedMailProcessing
{
	public interface IMailOnHoldObserver
	{
		int Priority { get; }
		Type StatusType { get; }
		Task InitializeAsync([NotNull] Trace trace);
		Task<IEnumerable<IMailOnHold>> ProcessAsync([NotNull] IEnumerable<IMailOnHold> mailsOnHold, EmailAddress sender, ConnectionContext connectionContext, CancellationToken cancellationToken);
	}
}
