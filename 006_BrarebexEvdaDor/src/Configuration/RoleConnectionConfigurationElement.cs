using System.Configuration;
using System.Xml;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The base class of the connections from the intranet role to another role of the
	/// installation. Each kind of role is written as an element of the name it is registered with
	/// in <see cref="RoleConnectionElementCollection"/>.
	/// </summary>
	public abstract class RoleConnectionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the key that identifies the role; replication addresses the role by it.
		/// </summary>
		[ConfigurationProperty("key", IsRequired = true, IsKey = true)]
		public string Key
		{
			get { return (string)this["key"]; }
			set { this["key"] = value; }
		}

		/// <summary>
		/// Gets or sets the display name of the role.
		/// </summary>
		[ConfigurationProperty("name")]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the host name or address the role is reached at.
		/// </summary>
		[ConfigurationProperty("address", IsRequired = true)]
		public string Address
		{
			get { return (string)this["address"]; }
			set { this["address"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the certificate the role must authenticate with.
		/// </summary>
		[ConfigurationProperty("expectedServerCertificateThumbprint")]
		public string ExpectedServerCertificateThumbprint
		{
			get { return (string)this["expectedServerCertificateThumbprint"]; }
			set { this["expectedServerCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Writes the element under the name its kind is registered with.
		/// </summary>
		protected override bool SerializeToXmlElement(XmlWriter writer, string elementName)
		{
			return base.SerializeToXmlElement(writer, RoleConnectionElementCollection.GetElementName(GetType()) ?? elementName);
		}
	}
}
