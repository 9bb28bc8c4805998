using System;
using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// How long mails held by the gateway are kept.
	/// </summary>
	public sealed class MailsOnHoldConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets how long a mail held for automatic encryption is kept before it is discarded.
		/// </summary>
		[ConfigurationProperty("retentionPeriodForAutoEncryptionMails", DefaultValue = "30.00:00:00")]
		[TimeSpanValidator(MinValueString = "00:00:00")]
		public TimeSpan RetentionPeriodForAutoEncryptionMails
		{
			get { return (TimeSpan)this["retentionPeriodForAutoEncryptionMails"]; }
			set { this["retentionPeriodForAutoEncryptionMails"] = value; }
		}
	}
}
