/*
 * Dispatcher configuration that adds nothing to its SMTP base.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	public class QueuedSmtpDispatcherConfiguration : SmtpDispatcherConfiguration
	{
	}
}
