using System.Configuration;
using System.Xml;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The base class of the text message providers; the kind of provider follows from the class.
	/// </summary>
	public abstract class TextMessageProviderConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the provider profile.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Writes the element under the tag name its kind is registered with in <see cref="TextMessageProviderConfigurationElementCollection"/>.
		/// </summary>
		protected override bool SerializeToXmlElement(XmlWriter writer, string elementName)
		{
			return base.SerializeToXmlElement(writer, TextMessageProviderConfigurationElementCollection.GetElementName(GetType()) ?? elementName);
		}
	}
}
