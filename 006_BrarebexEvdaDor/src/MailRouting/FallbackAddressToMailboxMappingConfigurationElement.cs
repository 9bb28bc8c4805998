using System.ComponentModel;
using System.Configuration;
using Brarebex.Net;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The address a mail for a De-Mail mailbox is delivered to.
	/// </summary>
	public sealed class FallbackAddressToMailboxMappingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the mailbox.
		/// </summary>
		[ConfigurationProperty("mailboxName", IsRequired = true, IsKey = true)]
		public string MailboxName
		{
			get { return (string)this["mailboxName"]; }
			set { this["mailboxName"] = value; }
		}

		/// <summary>
		/// Gets or sets the internal address the mails of the mailbox go to.
		/// </summary>
		[ConfigurationProperty("fallbackAddress")]
		[TypeConverter(typeof(EmailAddressTypeConverter))]
		public EmailAddress FallbackAddress
		{
			get { return (EmailAddress)this["fallbackAddress"]; }
			set { this["fallbackAddress"] = value; }
		}
	}
}
