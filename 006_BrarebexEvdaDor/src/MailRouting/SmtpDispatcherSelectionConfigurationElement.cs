using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// Determines how the SMTP dispatcher for a mail is selected, for example for the mails received
	/// over inbound connections.
	/// </summary>
	public sealed class SmtpDispatcherSelectionConfigurationElement : ConfigurationElement
	{
	}
}
