using System;

namespace Brarebex.EvdaDor.WebPortal
{
	/// <summary>
	/// The web portal settings the services outside the portal read.
	/// </summary>
	public interface IBasicWebPortalConfigurationService
	{
		/// <summary>
		/// Gets the URL of the web portal as reached from the internet.
		/// </summary>
		Uri ExternalServerUrl { get; }

		/// <summary>
		/// Gets the URL of the web portal as reached from the internal network, or <see langword="null"/> if there is none.
		/// </summary>
		Uri InternalServerUrl { get; }

		/// <summary>
		/// Gets how long an uploaded file is kept.
		/// </summary>
		TimeSpan DefaultFileLifeTime { get; }

		/// <summary>
		/// Gets whether uploaded files are scanned for malware.
		/// </summary>
		bool UseCyrenAntivirus { get; }

		/// <summary>
		/// Gets how strong the passwords of the portal's users must be.
		/// </summary>
		PdfMailPasswordStrength PasswordStrength { get; }

		/// <summary>
		/// Gets whether large files may be uploaded to the portal.
		/// </summary>
		bool IsLargeFileTransferEnabled { get; }

		/// <summary>
		/// Gets whether attachments of PDF mails are kept on the portal instead of in the mail.
		/// </summary>
		bool AvoidAttachmentsInPdfMail { get; }

		/// <summary>
		/// Gets whether the keys of quarantined files are sent to the other portal roles.
		/// </summary>
		bool StoreEncryptionKeysForQuarantinedFiles { get; }

		/// <summary>
		/// Gets the secret the Outlook add-in sends with its requests; empty when none is set.
		/// </summary>
		string SharedSecret { get; }
	}
}
