using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// An entry of a content filter set: which attachments it matches, by file name or media type,
	/// and the names of the actions taken on them.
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
		/// Gets or sets the pattern the file name of an attachment is matched with, for example <c>*.exe</c>.
		/// </summary>
		[ConfigurationProperty("fileNamePattern")]
		public string FileNamePattern
		{
			get { return (string)this["fileNamePattern"]; }
			set { this["fileNamePattern"] = value; }
		}

		/// <summary>
		/// Gets or sets the media type an attachment is matched with, for example <c>application/zip</c>.
		/// </summary>
		[ConfigurationProperty("mediaType")]
		public string MediaType
		{
			get { return (string)this["mediaType"]; }
			set { this["mediaType"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the action taken on matching attachments of trusted mails.
		/// </summary>
		[ConfigurationProperty("actionOnTrustedMails")]
		public string ActionOnTrustedMails
		{
			get { return (string)this["actionOnTrustedMails"]; }
			set { this["actionOnTrustedMails"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the action taken on matching attachments of untrusted mails.
		/// </summary>
		[ConfigurationProperty("actionOnUntrustedMails")]
		public string ActionOnUntrustedMails
		{
			get { return (string)this["actionOnUntrustedMails"]; }
			set { this["actionOnUntrustedMails"] = value; }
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
	}
}
