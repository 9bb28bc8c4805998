using System.ComponentModel;
using System.Configuration;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// Whether and with which user name and password a connection to a server authenticates.
	/// </summary>
	public sealed class NetworkAuthenticationConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets whether the connection authenticates.
		/// </summary>
		[ConfigurationProperty("isEnabled")]
		public bool IsEnabled
		{
			get { return (bool)this["isEnabled"]; }
			set { this["isEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		[ConfigurationProperty("username")]
		public string Username
		{
			get { return (string)this["username"]; }
			set { this["username"] = value; }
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
	}
}
