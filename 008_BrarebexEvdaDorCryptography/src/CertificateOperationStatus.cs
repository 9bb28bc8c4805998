/*
 * Outcome codes for certificate operations, with None as the zero default and specific failure
 * kinds for signing, sending, connection, trust center and key generation.
 */
namespace Brarebex.EvdaDor.Cryptography
{
	public enum CertificateOperationStatus
	{
		None,

		Success,

		Unknown,

		SignatureFailure,

		SendFailure,

		GatewayRoleConnectionFailure,

		TrustCenterError,

		KeyGenerationError
	}
}
