using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Base of the named actions that the entries of content filter sets refer to.
	/// </summary>
	[Serializable]
	[KnownType(typeof(SmtpContentFilterAction))]
	[KnownType(typeof(WebPortalContentFilterAction))]
	public abstract class ContentFilterAction
	{
		/// <summary>
		/// Gets or sets a value indicating whether a page telling about the conversion is put in front
		/// of Office documents converted to PDF.
		/// </summary>
		public bool AddInformationalPrefacePage { get; set; }

		/// <summary>
		/// Gets or sets the name by which the entries of content filter sets refer to the action.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the mail or file is held until an administrator approves it.
		/// </summary>
		public bool RequireAdministrativeApproval { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the administrators are told about a held mail or file.
		/// </summary>
		public bool SendAdministrativeNotification { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the attachment is uploaded to the Web Portal and
		/// replaced by a download link.
		/// </summary>
		public bool KeepAttachmentOnWebPortal { get; set; }

		/// <summary>
		/// Gets or sets what becomes of the original of a disarmed document.
		/// </summary>
		public DocumentRetentionType OriginalDocumentRetention { get; set; }

		/// <summary>
		/// Gets or sets the time after which a held mail or file is approved without an administrator,
		/// or <c>null</c> if it waits for one.
		/// </summary>
		public TimeSpan? AutoApproveThreshold { get; set; }

		/// <summary>
		/// Returns how severe the action is; where filter sets disagree, the most severe action wins.
		/// </summary>
		public abstract int GetSeverity();

		/// <summary>
		/// Gets or sets a value indicating whether Word documents are converted to PDF.
		/// </summary>
		public bool ConvertWordDocumentToPdf { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Excel spreadsheets are converted to PDF.
		/// </summary>
		public bool ConvertExcelDocumentToPdf { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether JavaScript, embedded files and other active
		/// content are removed from PDF documents.
		/// </summary>
		public bool RemoveActiveContentFromPdf { get; set; }

		/// <summary>
		/// Returns whether the action disarms any kind of document.
		/// </summary>
		public bool IsContentDisarmEnabled()
		{
			return ConvertWordDocumentToPdf || ConvertExcelDocumentToPdf || RemoveActiveContentFromPdf;
		}
	}
}
