using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// An address pattern whose e-mails an archive profile archives.
	/// </summary>
	public sealed class ArchiveTargetConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the pattern, for example an address or a domain.
		/// </summary>
		[ConfigurationProperty("match", IsRequired = true, IsKey = true)]
		public string Match
		{
			get { return (string)this["match"]; }
			set { this["match"] = value; }
		}
	}
}
