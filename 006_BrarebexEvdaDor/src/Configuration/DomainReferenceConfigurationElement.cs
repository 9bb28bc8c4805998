using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A reference to a domain by its name.
	/// </summary>
	public sealed class DomainReferenceConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get => (string)this["name"];
			set => this["name"] = value;
		}
	}
}
