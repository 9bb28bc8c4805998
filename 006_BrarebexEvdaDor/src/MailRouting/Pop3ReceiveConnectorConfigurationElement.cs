using System.ComponentModel;
using System.Configuration;
using Brarebex.Net;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A receive connector that fetches mails from a mailbox on a POP3 server.
	/// </summary>
	public sealed class Pop3ReceiveConnectorConfigurationElement : PullReceiveConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the host name of the POP3 server.
		/// </summary>
		[ConfigurationProperty("hostName")]
		public string HostName
		{
			get { return (string)this["hostName"]; }
			set { this["hostName"] = value; }
		}

		/// <summary>
		/// Gets or sets the port of the POP3 server.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 110)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		/// <summary>
		/// Gets or sets the credentials for the mailbox.
		/// </summary>
		[ConfigurationProperty("authentication")]
		public NetworkAuthenticationConfigurationElement Authentication
		{
			get { return (NetworkAuthenticationConfigurationElement)this["authentication"]; }
			set { this["authentication"] = value; }
		}

		/// <summary>
		/// Gets or sets the internal address fetched mails are delivered to when no recipient can be resolved.
		/// </summary>
		[ConfigurationProperty("associatedInternalMailAddress")]
		[TypeConverter(typeof(EmailAddressTypeConverter))]
		public EmailAddress AssociatedInternalMailAddress
		{
			get { return (EmailAddress)this["associatedInternalMailAddress"]; }
			set { this["associatedInternalMailAddress"] = value; }
		}

		/// <summary>
		/// Gets or sets how the recipients of a fetched mail are found.
		/// </summary>
		[ConfigurationProperty("recipientAddressResolution")]
		public Pop3RecipientAddressResolution RecipientAddressResolution
		{
			get { return (Pop3RecipientAddressResolution)this["recipientAddressResolution"]; }
			set { this["recipientAddressResolution"] = value; }
		}

		/// <summary>
		/// Gets or sets whether fetched mails are deleted from the server.
		/// </summary>
		[ConfigurationProperty("deleteMessagesFromServer")]
		public bool DeleteMessagesFromServer
		{
			get { return (bool)this["deleteMessagesFromServer"]; }
			set { this["deleteMessagesFromServer"] = value; }
		}
	}
}
