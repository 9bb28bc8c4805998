using System.ComponentModel;
using System.Configuration;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// An archive profile of a mailbox archive: the mailbox the e-mails are sent to.
	/// </summary>
	public sealed class MailboxArchiveProfileConfigurationElement : SimpleArchiveProfileConfigurationElement
	{
		/// <summary>
		/// Gets or sets the address of the archive mailbox.
		/// </summary>
		[ConfigurationProperty("mailAddress")]
		[TypeConverter(typeof(EmailAddressTypeConverter))]
		public EmailAddress MailAddress
		{
			get { return (EmailAddress)this["mailAddress"]; }
			set { this["mailAddress"] = value; }
		}
	}
}
