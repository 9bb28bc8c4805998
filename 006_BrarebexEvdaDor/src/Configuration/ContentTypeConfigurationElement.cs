using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A media type a content filter condition matches, for example <c>application/zip</c>.
	/// </summary>
	public sealed class ContentTypeConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the media type.
		/// </summary>
		[ConfigurationProperty("value", IsRequired = true, IsKey = true)]
		public string Value
		{
			get { return (string)this["value"]; }
			set { this["value"] = value; }
		}
	}
}
