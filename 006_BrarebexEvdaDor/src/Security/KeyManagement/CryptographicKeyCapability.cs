namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// Whether a key can be used for an operation (encryption or signing) and whether it is used.
	/// </summary>
	public enum CryptographicKeyCapability
	{
		None,

		/// <summary>
		/// The key cannot be used for the operation.
		/// </summary>
		NotSupported,

		/// <summary>
		/// The key can be used for the operation, but another key is used.
		/// </summary>
		IsSupported,

		/// <summary>
		/// The key is used for the operation.
		/// </summary>
		IsActive
	}
}
