using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// A mail header field that is archived with the e-mails.
	/// </summary>
	public sealed class HeaderFieldConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the header field.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}
	}
}
