namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// Names the key store a replicated key change is meant for.
	/// </summary>
	public enum KeyStoreId
	{
		/// <summary>
		/// The store of the internal users' keys.
		/// </summary>
		Private = 0,

		/// <summary>
		/// The store of the partners' public keys.
		/// </summary>
		PartnerKeyStore = 1,

		/// <summary>
		/// Same as <see cref="Private" />: active signing keys are only held by the private key store.
		/// </summary>
		Signing = Private
	}
}
