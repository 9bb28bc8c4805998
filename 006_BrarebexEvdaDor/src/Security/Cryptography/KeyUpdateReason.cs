namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// Why a key store changes a key: a local change is replicated, a replicated one is not sent back.
	/// </summary>
	public enum KeyUpdateReason
	{
		ConfigurationChanged,

		Replicated
	}
}
