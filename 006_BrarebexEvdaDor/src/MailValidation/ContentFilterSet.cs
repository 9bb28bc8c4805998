using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// A named set of content filter entries with the limits that apply to the mails it filters.
	/// </summary>
	[Serializable]
	public class ContentFilterSet
	{
		public ContentFilterSet()
		{
			FilterEntries = new List<ContentFilterEntry>();
		}

		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the largest mail size in bytes; null for no limit.
		/// </summary>
		public long? MaxMailSize { get; set; }

		/// <summary>
		/// Gets or sets the deepest archive nesting level that is still scanned; deeper archives are
		/// rejected. Null for no limit.
		/// </summary>
		public int? RejectNestedArchiveThreshold { get; set; }

		/// <summary>
		/// Gets or sets the attachment size in bytes above which attachments are moved to the Web
		/// Portal; null to keep them in the mail.
		/// </summary>
		public long? AutoUploadToWebPortalThreshold { get; set; }

		/// <summary>
		/// Gets or sets the entries; the first entry that matches a file decides its action.
		/// </summary>
		public IList<ContentFilterEntry> FilterEntries { get; set; }
	}
}
