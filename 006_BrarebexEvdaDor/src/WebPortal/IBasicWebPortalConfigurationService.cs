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
	}
}
