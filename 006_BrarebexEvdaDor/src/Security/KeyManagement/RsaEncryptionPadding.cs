namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The padding of an RSA encryption.
	/// </summary>
	public enum RsaEncryptionPadding
	{
		/// <summary>
		/// No padding is set.
		/// </summary>
		None = 0,

		/// <summary>
		/// OAEP with SHA-1.
		/// </summary>
		OaepSha1
	}
}
