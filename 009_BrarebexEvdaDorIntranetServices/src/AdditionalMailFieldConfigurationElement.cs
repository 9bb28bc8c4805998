using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents the configuration of an additional mail field. These fields are loaded and exposed via an API.
	/// </summary>
	public class AdditionalMailFieldConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the field.
		/// </summary>
		/// <value>The name of the field.</value>
		[ConfigurationProperty("name")]
		public string Name
		{
			// This name is also the key in AdditionalMailFieldConfigurationElementCollection, so
			// each name may occur only once.
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}
	}
}
