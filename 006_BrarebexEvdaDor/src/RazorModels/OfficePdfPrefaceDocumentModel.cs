using System;

namespace Brarebex.EvdaDor.RazorModels
{
	/// <summary>
	/// The model of the ConvertOfficeDocumentToPdfPreface template: the page put in front of an Office document
	/// converted to PDF.
	/// </summary>
	public class OfficePdfPrefaceDocumentModel
	{
		public OfficePdfPrefaceDocumentModel(Uri downloadLinkOriginalDocument, bool requireAdministrativeApproval, TimeSpan? autoApproveThreshold, OriginalDocumentUploadResult uploadResult, OriginalDocumentType originalDocumentType)
		{
			DownloadLinkOriginalDocument = downloadLinkOriginalDocument;
			RequireAdministrativeApproval = requireAdministrativeApproval;
			AutoApproveThreshold = autoApproveThreshold;
			UploadResult = uploadResult;
			OriginalDocumentType = originalDocumentType;
		}

		/// <summary>
		/// Where the original document can be downloaded from the web portal, or null.
		/// </summary>
		public Uri DownloadLinkOriginalDocument { get; }

		/// <summary>
		/// Whether an administrator must approve the download of the original.
		/// </summary>
		public bool RequireAdministrativeApproval { get; }

		/// <summary>
		/// The time after which the download is approved without an administrator, or null.
		/// </summary>
		public TimeSpan? AutoApproveThreshold { get; }

		public OriginalDocumentUploadResult UploadResult { get; }

		public OriginalDocumentType OriginalDocumentType { get; }
	}
}
