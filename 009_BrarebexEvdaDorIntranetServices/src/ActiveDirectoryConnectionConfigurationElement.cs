using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a configuration element for an Active Directory connection.
	/// </summary>
	[UsedImplicitly]
	public class ActiveDirectoryConnectionConfigurationElement : LdapDirectoryConnectionConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether to use windows authentication.
		/// </summary>
		/// <value><c>true</c> if windows authentication should be used; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("useIntegratedAuthentication", DefaultValue = true)]
		public bool UseIntegratedAuthentication
		{
			// No useIntegratedAuthentication attribute means true, so an element written without it
			// falls back to Windows authentication rather than explicit credentials.
			get { return (bool)this["useIntegratedAuthentication"]; }
			set { this["useIntegratedAuthentication"] = value; }
		}

		/// <summary>
		/// Gets or sets the Active Directory protocol.
		/// </summary>
		/// <value>Either Ldap or GlobalCatalog.</value>
		[ConfigurationProperty("protocol", DefaultValue = ActiveDirectoryConnectionProtocol.GlobalCatalog)]
		public ActiveDirectoryConnectionProtocol Protocol
		{
			// When the attribute is absent the default is GlobalCatalog, unlike the connection
			// string builder, which starts from Ldap.
			get { return (ActiveDirectoryConnectionProtocol)this["protocol"]; }
			set { this["protocol"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use encryption from bind time. Using TLS encryption needs more time during bind time.
		/// </summary>
		/// <value><c>true</c> if TLS should be used; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("useTls")]
		public bool UseTls
		{
			// No default value is declared, so an absent attribute reads back as false for a bool
			// property.
			get { return (bool)this["useTls"]; }
			set { this["useTls"] = value; }
		}

		/// <summary>
		/// Gets the identifier used to access the configuration store.
		/// </summary>
		/// <value>
		/// The store identifier.
		/// </value>
		public override string StoreId => "activeDirectory";
	}
}
