using System;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// An entry of a content filter set: which files it matches, and the names of the actions for
	/// them in trusted and in untrusted mails.
	/// </summary>
	[Serializable]
	public class ContentFilterEntry
	{
		/// <summary>
		/// Gets or sets the display name of the entry.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the file name pattern, e.g. "*.exe"; null when the entry matches by media type only.
		/// </summary>
		public string FileNamePattern { get; set; }

		/// <summary>
		/// Gets or sets the media type, e.g. "application/x-msdownload"; null when the entry matches by file name only.
		/// </summary>
		public string MediaType { get; set; }

		/// <summary>
		/// Gets or sets the name of the action for matching files in mails from trusted senders.
		/// </summary>
		public string ActionOnTrustedMails { get; set; }

		/// <summary>
		/// Gets or sets the name of the action for matching files in other mails.
		/// </summary>
		public string ActionOnUntrustedMails { get; set; }

		/// <summary>
		/// Gets or sets the name of the action for matching files uploaded to the Web Portal.
		/// </summary>
		public string ActionOnWebPortalMails { get; set; }
	}
}
