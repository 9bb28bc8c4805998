using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// An archive profile that also says how attachments and e-mail properties are stored.
	/// </summary>
	public abstract class CompleteArchiveProfileConfigurationElement : SimpleArchiveProfileConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether attachments are archived as documents of their own.
		/// </summary>
		[ConfigurationProperty("archiveAttachmentsSeparately", DefaultValue = false)]
		public bool ArchiveAttachmentsSeparately
		{
			get { return (bool)this["archiveAttachmentsSeparately"]; }
			set { this["archiveAttachmentsSeparately"] = value; }
		}

		/// <summary>
		/// Gets the mapping of e-mail properties to properties of the archive.
		/// </summary>
		[ConfigurationProperty("propertyMapping")]
		public ArchivePropertyMappingConfigurationElementCollection PropertyMapping => (ArchivePropertyMappingConfigurationElementCollection)this["propertyMapping"];
	}
}
