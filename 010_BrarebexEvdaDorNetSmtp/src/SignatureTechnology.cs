namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines the technology that is used to sign a mail.
	/// </summary>
	public enum SignatureTechnology
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// The mail is signed using S/MIME and x509 certificates.
		/// </summary>
		SMime,

		/// <summary>
		/// The mail is signed using OpenPgp.
		/// </summary>
		OpenPgp
	}
}
