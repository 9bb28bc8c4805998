using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A text message provider reached through HTTP: the message is sent by requesting a URL made
	/// from <see cref="RelativePathTemplate"/> on the provider's host.
	/// </summary>
	public abstract class HttpTextMessageProviderConfigurationElement : TextMessageProviderConfigurationElement
	{
		/// <summary>
		/// Gets or sets the host name of the provider.
		/// </summary>
		[ConfigurationProperty("hostname", IsRequired = true)]
		public string Hostname
		{
			get { return (string)this["hostname"]; }
			set { this["hostname"] = value; }
		}

		/// <summary>
		/// Gets or sets the TCP port of the provider.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 443)]
		[IntegerValidator(MinValue = 1, MaxValue = 65535)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		/// <summary>
		/// Gets or sets whether the connection to the provider is encrypted.
		/// </summary>
		[ConfigurationProperty("protocolEncryption", DefaultValue = ProtocolEncryption.Tls)]
		public ProtocolEncryption ProtocolEncryption
		{
			get { return (ProtocolEncryption)this["protocolEncryption"]; }
			set { this["protocolEncryption"] = value; }
		}

		/// <summary>
		/// Gets or sets the template of the path and query requested, with the placeholders
		/// sender, recipient, body, username and password.
		/// </summary>
		[ConfigurationProperty("relativePathTemplate", IsRequired = true)]
		public string RelativePathTemplate
		{
			get { return (string)this["relativePathTemplate"]; }
			set { this["relativePathTemplate"] = value; }
		}

		/// <summary>
		/// Gets or sets the sender the messages are sent as.
		/// </summary>
		[ConfigurationProperty("sender")]
		public string Sender
		{
			get { return (string)this["sender"]; }
			set { this["sender"] = value; }
		}

		/// <summary>
		/// Gets or sets the country calling code put in front of phone numbers without one, for example <c>49</c>.
		/// </summary>
		[ConfigurationProperty("defaultCountryCode")]
		public string DefaultCountryCode
		{
			get { return (string)this["defaultCountryCode"]; }
			set { this["defaultCountryCode"] = value; }
		}

		/// <summary>
		/// Gets or sets the user name at the provider.
		/// </summary>
		[ConfigurationProperty("username")]
		public string Username
		{
			get { return (string)this["username"]; }
			set { this["username"] = value; }
		}

		/// <summary>
		/// Gets or sets the password at the provider.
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
