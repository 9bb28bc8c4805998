using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// A connection that archives e-mails in a d.3 archive.
	/// </summary>
	public sealed class D3ArchiveConnectionConfigurationElement : ArchiveConnectionConfigurationElement
	{
		/// <summary>
		/// Gets or sets the path of the archive.
		/// </summary>
		[ConfigurationProperty("path")]
		public string Path
		{
			get { return (string)this["path"]; }
			set { this["path"] = value; }
		}

		/// <summary>
		/// Gets the profiles that select the e-mails archived through this connection.
		/// </summary>
		[ConfigurationProperty("profiles")]
		public ArchiveProfileConfigurationElementCollection<D3ArchiveProfileConfigurationElement> Profiles => (ArchiveProfileConfigurationElementCollection<D3ArchiveProfileConfigurationElement>)this["profiles"];
	}
}
