using System.Configuration;

using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// An action taken on an attachment of a mail passing the gateway.
	/// </summary>
	public sealed class SmtpContentFilterActionConfigurationElement : ContentFilterActionConfigurationElement
	{
		/// <summary>
		/// Gets or sets what happens to the attachment.
		/// </summary>
		[ConfigurationProperty("actionType", DefaultValue = SmtpContentFilterActionType.None)]
		public SmtpContentFilterActionType ActionType
		{
			get { return (SmtpContentFilterActionType)this["actionType"]; }
			set { this["actionType"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the recipient needs a password to open the attachment.
		/// </summary>
		[ConfigurationProperty("isAttachmentPasswordRequired", DefaultValue = false)]
		public bool IsAttachmentPasswordRequired
		{
			get { return (bool)this["isAttachmentPasswordRequired"]; }
			set { this["isAttachmentPasswordRequired"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether a copy of the attachment is kept on the Web Portal.
		/// </summary>
		[ConfigurationProperty("keepAttachmentOnWebPortal", DefaultValue = false)]
		public bool KeepAttachmentOnWebPortal
		{
			get { return (bool)this["keepAttachmentOnWebPortal"]; }
			set { this["keepAttachmentOnWebPortal"] = value; }
		}
	}
}
