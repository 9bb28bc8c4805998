namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The padding of an RSA signature.
	/// </summary>
	public enum RsaSignaturePadding
	{
		/// <summary>
		/// No padding is set.
		/// </summary>
		None = 0,

		/// <summary>
		/// SHA-1.
		/// </summary>
		Sha1
	}
}
