using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A dispatcher that hands mails on to a smarthost.
	/// </summary>
	public sealed class SmarthostDispatcherConfigurationElement : SecurableSmtpDispatcherConfigurationElement
	{
		/// <summary>
		/// Gets or sets the host name of the smarthost.
		/// </summary>
		[ConfigurationProperty("host", IsRequired = true)]
		public string Host
		{
			get { return (string)this["host"]; }
			set { this["host"] = value; }
		}

		/// <summary>
		/// Gets or sets the port of the smarthost.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 25)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		/// <summary>
		/// Gets or sets how the dispatcher authenticates at the smarthost.
		/// </summary>
		[ConfigurationProperty("authentication")]
		public NetworkAuthenticationConfigurationElement Authentication
		{
			get { return (NetworkAuthenticationConfigurationElement)this["authentication"]; }
			set { this["authentication"] = value; }
		}

		/// <summary>
		/// Gets the key of the dispatcher within its collection, host and port.
		/// </summary>
		protected internal override string Key => Host + ":" + Port;
	}
}
