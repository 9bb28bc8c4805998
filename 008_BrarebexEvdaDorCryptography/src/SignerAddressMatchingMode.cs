/*
 * Configured policy for matching sender and signer addresses; None is rejected by
 * SMimeSignatureValidationResult.VerifySignatureAddressMatching.
 */
namespace Brarebex.EvdaDor.Cryptography
{
	public enum SignerAddressMatchingMode
	{
		None,

		AllowAnyAddress,

		RequireDomainMatch,

		RequireExactMatch
	}
}
