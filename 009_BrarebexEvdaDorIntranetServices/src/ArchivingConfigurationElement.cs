using System.Configuration;

using Brarebex.EvdaDor.Archiving;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents archiving configurations for connections and header fields.
	/// </summary>
	public class ArchivingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets a collection of all archive connections.
		/// </summary>
		/// <value>The archive connections.</value>
		[ConfigurationProperty("connections")]
		public ArchiveConnectionConfigurationElementCollection Connections
		{
			// Configuration collections are read-only properties; entries are added to the
			// returned collection rather than replacing it.
			get { return (ArchiveConnectionConfigurationElementCollection)this["connections"]; }
		}

		/// <summary>
		/// Gets the settings for archiving cleanup tasks.
		/// </summary>
		/// <value>The file system archive cleanup settings.</value>
		[ConfigurationProperty("fileSystemArchiveCleanup")]
		public FileSystemArchiveCleanupConfigurationElement FileSystemArchiveCleanup
		{
			// No setter is exposed; callers change the cleanup settings on the returned element
			// itself.
			get { return (FileSystemArchiveCleanupConfigurationElement)this["fileSystemArchiveCleanup"]; }
		}

		/// <summary>
		/// Gets the settings for the additional mail header fields.
		/// </summary>
		[ConfigurationProperty("additionalHeaderFields")]
		public HeaderFieldConfigurationElementCollection AdditionalHeaderFields => (HeaderFieldConfigurationElementCollection) this["additionalHeaderFields"];
	}
}
