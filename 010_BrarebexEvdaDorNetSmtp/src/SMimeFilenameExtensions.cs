namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// File name extensions of S/MIME parts.
	/// </summary>
	internal static class SMimeFilenameExtensions
	{
		/// <summary>
		/// Shares the ".p7m" extension with AuthEnvelopedData, so the extension alone does not tell
		/// the two apart.
		/// </summary>
		public const string SignedEnvelopedData = ".p7m";
		public const string CertificatesOnly = ".p7c";
		public const string CompressedData = ".p7z";
		public const string SignatureSigendData = ".p7s";
		public const string AuthEnvelopedData = ".p7m";
	}
}
