using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Security.PublicKeyLookup
{
	/// <summary>
	/// A public LDAP directory in which the certificates of partners are looked up.
	/// </summary>
	public sealed class PublicLdapDirectoryConnectionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the id of the connection.
		/// </summary>
		[ConfigurationProperty("id", IsRequired = true, IsKey = true)]
		public string Id
		{
			get { return (string)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets or sets the display name of the directory.
		/// </summary>
		[ConfigurationProperty("name")]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the host name of the directory server.
		/// </summary>
		[ConfigurationProperty("server", IsRequired = true)]
		public string Server
		{
			get { return (string)this["server"]; }
			set { this["server"] = value; }
		}

		/// <summary>
		/// Gets or sets the TCP port of the directory server.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 389)]
		[IntegerValidator(MinValue = 1, MaxValue = 65535)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		/// <summary>
		/// Gets or sets the distinguished name of the entry the search starts at.
		/// </summary>
		[ConfigurationProperty("searchBase")]
		public string SearchBase
		{
			get { return (string)this["searchBase"]; }
			set { this["searchBase"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the connection is encrypted with SSL.
		/// </summary>
		[ConfigurationProperty("useSsl", DefaultValue = false)]
		public bool UseSsl
		{
			get { return (bool)this["useSsl"]; }
			set { this["useSsl"] = value; }
		}

		/// <summary>
		/// Gets or sets the user name, or <c>null</c> for anonymous access.
		/// </summary>
		[ConfigurationProperty("userName")]
		public string UserName
		{
			get { return (string)this["userName"]; }
			set { this["userName"] = value; }
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		[ConfigurationProperty("password")]
		[TypeConverter(typeof(DpapiProtectedStringConverter))]
		public string Password
		{
			get { return (string)this["password"]; }
			set { this["password"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether users are notified about the keys found in the directory.
		/// </summary>
		[ConfigurationProperty("areUserNotificationsEnabled", DefaultValue = false)]
		public bool AreUserNotificationsEnabled
		{
			get { return (bool)this["areUserNotificationsEnabled"]; }
			set { this["areUserNotificationsEnabled"] = value; }
		}
	}
}
