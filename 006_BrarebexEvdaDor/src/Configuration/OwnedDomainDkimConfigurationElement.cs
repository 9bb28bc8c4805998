using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// How the outbound mails of an owned domain are signed with DKIM: the key is found by its
	/// name and signing domain.
	/// </summary>
	public sealed class OwnedDomainDkimConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether outbound mails of the domain are signed.
		/// </summary>
		[ConfigurationProperty("isEnabled", DefaultValue = false)]
		public bool IsEnabled
		{
			get { return (bool)this["isEnabled"]; }
			set { this["isEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the DKIM key.
		/// </summary>
		[ConfigurationProperty("name")]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the signing domain of the DKIM key.
		/// </summary>
		[ConfigurationProperty("domain")]
		public string Domain
		{
			get { return (string)this["domain"]; }
			set { this["domain"] = value; }
		}
	}
}
