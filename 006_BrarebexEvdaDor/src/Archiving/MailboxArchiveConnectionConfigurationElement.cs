using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// A connection that archives e-mails by sending them to a mailbox.
	/// </summary>
	public sealed class MailboxArchiveConnectionConfigurationElement : ArchiveConnectionConfigurationElement
	{
		/// <summary>
		/// Gets the profiles that select the e-mails archived through this connection.
		/// </summary>
		[ConfigurationProperty("profiles")]
		public ArchiveProfileConfigurationElementCollection<MailboxArchiveProfileConfigurationElement> Profiles => (ArchiveProfileConfigurationElementCollection<MailboxArchiveProfileConfigurationElement>)this["profiles"];
	}
}
