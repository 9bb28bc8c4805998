/*
 * Whether a signature travels attached to its content or detached from it; None is the default.
 */
namespace Brarebex.EvdaDor.Cryptography
{
	public enum SignaturePlacement
	{
		None,

		Attached,

		Detached
	}
}
