using System;
using System.ComponentModel;
using System.Configuration;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector for the DOI network: the mailer table names the DOI domains and their servers.
	/// </summary>
	public sealed class DoiSendConnectorConfigurationElement : SendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the URL the mailer table is downloaded from.
		/// </summary>
		[ConfigurationProperty("mailerTableSourceUrl", DefaultValue = null)]
		public Uri MailerTableSourceUrl
		{
			get { return (Uri)this["mailerTableSourceUrl"]; }
			set { this["mailerTableSourceUrl"] = value; }
		}

		/// <summary>
		/// Gets or sets the user name for the download.
		/// </summary>
		[ConfigurationProperty("userName")]
		public string UserName
		{
			get { return (string)this["userName"]; }
			set { this["userName"] = value; }
		}

		/// <summary>
		/// Gets or sets the password for the download.
		/// </summary>
		[ConfigurationProperty("password")]
		[TypeConverter(typeof(DpapiProtectedStringConverter))]
		public string Password
		{
			get { return (string)this["password"]; }
			set { this["password"] = value; }
		}

		/// <summary>
		/// Gets or sets when the mailer table was last downloaded; null for never.
		/// </summary>
		[ConfigurationProperty("lastSuccessfulSynchronization")]
		[TypeConverter(typeof(NullableTypeConverter<DateTime>))]
		public DateTime? LastSuccessfulSynchronization
		{
			get { return (DateTime?)this["lastSuccessfulSynchronization"]; }
			set { this["lastSuccessfulSynchronization"] = value; }
		}

		/// <summary>
		/// Gets or sets the smarthost of the DOI network.
		/// </summary>
		[ConfigurationProperty("doiSmartHost")]
		public string DoiSmartHost
		{
			get { return (string)this["doiSmartHost"]; }
			set { this["doiSmartHost"] = value; }
		}

		/// <summary>
		/// Gets or sets whether mails go directly to the servers of the mailer table or through the DOI smarthost.
		/// </summary>
		[ConfigurationProperty("deliveryMethod")]
		public DoiConnectorResolverDeliveryMethod DeliveryMethod
		{
			get { return (DoiConnectorResolverDeliveryMethod)this["deliveryMethod"]; }
			set { this["deliveryMethod"] = value; }
		}

		/// <summary>
		/// Gets or sets the cost of the connector; of several connectors for a domain the cheapest is used.
		/// </summary>
		[ConfigurationProperty("cost")]
		public int Cost
		{
			get { return (int)this["cost"]; }
			set { this["cost"] = value; }
		}

		/// <summary>
		/// Gets or sets what happens to a mail whose sender may not send into the DOI network.
		/// </summary>
		[ConfigurationProperty("invalidSenderBehaviour")]
		public DoiInvalidSenderBehaviour InvalidSenderBehaviour
		{
			get { return (DoiInvalidSenderBehaviour)this["invalidSenderBehaviour"]; }
			set { this["invalidSenderBehaviour"] = value; }
		}
	}
}
