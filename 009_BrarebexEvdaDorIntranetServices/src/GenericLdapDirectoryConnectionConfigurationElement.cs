using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Provides an encapsulation of the configuration for a generic LDAP connection.
	/// </summary>
	[UsedImplicitly]
	public sealed class GenericLdapDirectoryConnectionConfigurationElement : LdapDirectoryConnectionConfigurationElement
	{
		/// <summary>
		/// Gets the identifier of the store.
		/// </summary>
		/// <value>The store identifier.</value>
		public override string StoreId => "genericLdap";

		/// <summary>
		/// Gets or sets the LDAP authentication mode.
		/// </summary>
		/// <value>The LDAP authentication mode.</value>
		[ConfigurationProperty("authenticationMode", DefaultValue = LdapAuthenticationMode.Basic)]
		public LdapAuthenticationMode AuthenticationMode
		{
			// When the attribute is absent, Basic authentication is used.
			get { return (LdapAuthenticationMode)this["authenticationMode"]; }
			set { this["authenticationMode"] = value; }
		}

		/// <summary>
		/// Gets or sets the LDAP host port.
		/// </summary>
		/// <value>The LDAP host port.</value>
		[ConfigurationProperty("port", DefaultValue = 389)]
		public int Port
		{
			// Defaults to 389 when the attribute is absent.
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}
	}
}
