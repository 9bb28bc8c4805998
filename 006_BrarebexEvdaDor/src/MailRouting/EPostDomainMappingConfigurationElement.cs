using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The E-Post server an internal domain is delivered through.
	/// </summary>
	public sealed class EPostDomainMappingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the internal domain.
		/// </summary>
		[ConfigurationProperty("internalDomain", IsRequired = true, IsKey = true)]
		public string InternalDomain
		{
			get { return (string)this["internalDomain"]; }
			set { this["internalDomain"] = value; }
		}

		/// <summary>
		/// Gets or sets the host name of the server.
		/// </summary>
		[ConfigurationProperty("hostname")]
		public string Hostname
		{
			get { return (string)this["hostname"]; }
			set { this["hostname"] = value; }
		}

		/// <summary>
		/// Gets or sets the port of the server.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 25)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}
	}
}
