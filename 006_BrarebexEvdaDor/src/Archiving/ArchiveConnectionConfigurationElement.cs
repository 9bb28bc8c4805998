using System.Configuration;
using System.Xml;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The base class of the connections to an archive. Each kind of connection is written as an
	/// element of the name it is registered with in <see cref="ArchiveConnectionConfigurationElementCollection"/>.
	/// </summary>
	public abstract class ArchiveConnectionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the connection, which identifies it.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Writes the element under the name its kind is registered with.
		/// </summary>
		protected override bool SerializeToXmlElement(XmlWriter writer, string elementName)
		{
			return base.SerializeToXmlElement(writer, DynamicConfigurationElementCollection<ArchiveConnectionConfigurationElement, string>.GetElementName(GetType()) ?? elementName);
		}
	}
}
