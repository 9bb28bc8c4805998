using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The base class of the archive profiles: which e-mails of which addresses are archived.
	/// </summary>
	public abstract class SimpleArchiveProfileConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the profile, which identifies it within its connection.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets which inbound e-mails are archived.
		/// </summary>
		[ConfigurationProperty("archiveInboundEmails", DefaultValue = ArchiveEmails.None)]
		public ArchiveEmails ArchiveInboundEmails
		{
			get { return (ArchiveEmails)this["archiveInboundEmails"]; }
			set { this["archiveInboundEmails"] = value; }
		}

		/// <summary>
		/// Gets or sets which outbound e-mails are archived.
		/// </summary>
		[ConfigurationProperty("archiveOutboundEmails", DefaultValue = ArchiveEmails.None)]
		public ArchiveEmails ArchiveOutboundEmails
		{
			get { return (ArchiveEmails)this["archiveOutboundEmails"]; }
			set { this["archiveOutboundEmails"] = value; }
		}

		/// <summary>
		/// Gets the long-term archiving (LTANS) settings of the profile.
		/// </summary>
		[ConfigurationProperty("ltansArchiving")]
		public LtansArchivingConfigurationElement LtansArchiving => (LtansArchivingConfigurationElement)this["ltansArchiving"];

		/// <summary>
		/// Gets the address patterns whose e-mails the profile archives.
		/// </summary>
		[ConfigurationProperty("targets")]
		public ArchiveTargetConfigurationElementCollection Targets => (ArchiveTargetConfigurationElementCollection)this["targets"];
	}
}
