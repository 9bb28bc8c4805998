using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the smtpLogging element: whether the SMTP conversations of inbound and outbound
	/// mails are written to log files, and where.
	/// </summary>
	public sealed class SmtpLoggingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether the conversations of inbound mails are logged.
		/// </summary>
		[ConfigurationProperty("isEnabledForInboundMails", DefaultValue = false)]
		public bool IsEnabledForInboundMails
		{
			get { return (bool)this["isEnabledForInboundMails"]; }
			set { this["isEnabledForInboundMails"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the conversations of outbound mails are logged.
		/// </summary>
		[ConfigurationProperty("isEnabledForOutboundMails", DefaultValue = false)]
		public bool IsEnabledForOutboundMails
		{
			get { return (bool)this["isEnabledForOutboundMails"]; }
			set { this["isEnabledForOutboundMails"] = value; }
		}

		/// <summary>
		/// Gets or sets the directory the log files are written to.
		/// </summary>
		[ConfigurationProperty("path")]
		public string Path
		{
			get { return (string)this["path"]; }
			set { this["path"] = value; }
		}
	}
}
