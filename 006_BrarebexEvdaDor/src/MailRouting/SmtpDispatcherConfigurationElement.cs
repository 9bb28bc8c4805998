using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The settings shared by all kinds of SMTP dispatchers, which hand the mails of a send connector on.
	/// </summary>
	public abstract class SmtpDispatcherConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets the key of the dispatcher within its collection; by default its kind.
		/// </summary>
		protected internal virtual string Key => GetType().Name;
	}
}
