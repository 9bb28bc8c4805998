namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Content-Type parameters that are used for cryptography.
	/// </summary>
	public static class CryptographyContentTypeParameters
	{
		/// <summary>
		/// The protocol parameter is used in OpenPgp and in SMIME mails for signed mails according to RFC 3851.
		/// </summary>
		public const string Protocol = "protocol";

		/// <summary>
		/// The Message Integrity Check algorithm is used in SMIME signatures.
		/// </summary>
		public const string MessageIntegrityCheckAlgorithm = "micalg";

		/// <summary>
		/// The SMIME-Type is used to distinguish signed and certificates-only messages.
		/// </summary>
		public const string SMimeType = "smime-type";
	}
}
