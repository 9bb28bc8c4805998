namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A dispatcher that delivers mails directly to the mail servers the MX records of the recipient domain name.
	/// </summary>
	public sealed class DnsSmtpDispatcherConfigurationElement : SecurableSmtpDispatcherConfigurationElement
	{
	}
}
