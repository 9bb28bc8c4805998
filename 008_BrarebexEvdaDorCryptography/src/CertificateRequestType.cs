/*
 * Tells certificate requests apart from revocation requests; None is the zero default.
 */
namespace Brarebex.EvdaDor.Cryptography
{
	public enum CertificateRequestType
	{
		None,

		CertificateRequest,

		RevocationRequest
	}
}
