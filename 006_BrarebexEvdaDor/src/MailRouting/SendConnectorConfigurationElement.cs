using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The settings shared by all kinds of send connectors; each kind derives its own element.
	/// </summary>
	public abstract class SendConnectorConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the connector, which identifies it within its collection.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets the key that identifies the connector towards the web services; by default its name.
		/// </summary>
		public virtual string Key => Name;
	}
}
