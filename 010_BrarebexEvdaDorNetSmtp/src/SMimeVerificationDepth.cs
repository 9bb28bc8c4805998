namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines how deep an S/MIME signature is verified.
	/// </summary>
	public enum SMimeVerificationDepth
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// Errors are ignored.
		/// </summary>
		IngnoreErrors,

		/// <summary>
		/// Only the signature is verified.
		/// </summary>
		SignatureOnly,

		/// <summary>
		/// The signature and the certificate are verified.
		/// </summary>
		SignatureAndCertificate
	}
}
