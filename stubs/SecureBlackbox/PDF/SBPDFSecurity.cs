// Replaces SecureBlackbox's SBPDFSecurity unit: its initialization. Decryption itself is done by PDFsharp when
// SBPDF.TElPDFDocument.Decrypt reads the document.
namespace SBPDFSecurity
{
	/// <summary>
	/// The unit's global functions.
	/// </summary>
	public static class __Global
	{
		public static bool Initialized { get; private set; }

		/// <summary>
		/// Registers the password security handler; PDFsharp brings its own, so this only records the call.
		/// </summary>
		public static void Initialize()
		{
			Initialized = true;
		}
	}
}
