// Smallest version written by helper "cert" (the values CertificateService reads); the type belongs to "keys".
namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// The place of a certificate in a chain.
	/// </summary>
	public enum CertificateType
	{
		/// <summary>
		/// An end-entity certificate, such as a mail or server certificate.
		/// </summary>
		Personal,

		/// <summary>
		/// A certification authority certificate issued by another authority.
		/// </summary>
		Intermediate,

		/// <summary>
		/// A self-issued certification authority certificate.
		/// </summary>
		Root
	}
}
