using System.Configuration;

using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// An entry of a content filter set: the conditions of the attachments it matches and the names
	/// of the actions taken on them.
	/// </summary>
	public sealed class ContentFilterEntryConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the position of the entry in its set; entries are tried in this order.
		/// </summary>
		[ConfigurationProperty("index", IsRequired = true, IsKey = true)]
		public int Index
		{
			get { return (int)this["index"]; }
			set { this["index"] = value; }
		}

		/// <summary>
		/// Gets or sets the display name of the entry.
		/// </summary>
		[ConfigurationProperty("name")]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets the conditions of the entry; a file that meets one of them matches the entry.
		/// </summary>
		[ConfigurationProperty("conditions")]
		public ContentFilterEntryConditionConfigurationElementCollection Conditions => (ContentFilterEntryConditionConfigurationElementCollection)this["conditions"];

		/// <summary>
		/// Gets or sets the name of the action taken on matching attachments of trusted mails.
		/// </summary>
		[ConfigurationProperty("actionNameForTrustedMails")]
		public string ActionOnTrustedMails
		{
			get { return (string)this["actionNameForTrustedMails"]; }
			set { this["actionNameForTrustedMails"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the action taken on matching attachments of untrusted mails.
		/// </summary>
		[ConfigurationProperty("actionNameForUntrustedMails")]
		public string ActionOnUntrustedMails
		{
			get { return (string)this["actionNameForUntrustedMails"]; }
			set { this["actionNameForUntrustedMails"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the action taken on matching files uploaded to the Web Portal.
		/// </summary>
		[ConfigurationProperty("actionOnWebPortalMails")]
		public string ActionOnWebPortalMails
		{
			get { return (string)this["actionOnWebPortalMails"]; }
			set { this["actionOnWebPortalMails"] = value; }
		}

		/// <summary>
		/// Gets or sets where the action for uploaded files comes from when <see cref="ActionOnWebPortalMails"/> is empty.
		/// </summary>
		[ConfigurationProperty("actionOnWebPortalMailsFallback", DefaultValue = WebPortalContentFilterActionFallback.DecideByActionForUntrustedMails)]
		public WebPortalContentFilterActionFallback ActionOnWebPortalMailsFallback
		{
			get { return (WebPortalContentFilterActionFallback)this["actionOnWebPortalMailsFallback"]; }
			set { this["actionOnWebPortalMailsFallback"] = value; }
		}

		/// <summary>
		/// The entry as a content filter set reports a match: its name and the names of its actions.
		/// </summary>
		public static explicit operator ContentFilterEntry(ContentFilterEntryConfigurationElement element)
		{
			if (element == null)
			{
				return null;
			}

			return new ContentFilterEntry
			       {
				       Name = element.Name,
				       ActionOnTrustedMails = element.ActionOnTrustedMails,
				       ActionOnUntrustedMails = element.ActionOnUntrustedMails,
				       ActionOnWebPortalMails = element.ActionOnWebPortalMails
			       };
		}
	}
}
