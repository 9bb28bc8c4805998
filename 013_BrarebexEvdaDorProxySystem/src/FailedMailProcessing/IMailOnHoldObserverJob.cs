/*
 * Pairs an attachment identifier with the content filter action recorded for it.
 */
using System;
using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.ProxySystem.FailedMailProcessing
{
	public interface IMailOnHoldObserverJob
	{
		Guid AttachmentId { get; }
		SmtpContentFilterAction Action { get; }
	}
}
