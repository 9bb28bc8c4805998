namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// What a mail to one recipient is signed and encrypted with: S/MIME, PGP or nothing.
	/// </summary>
	public abstract class SigningAndEncryptionSettings
	{
		/// <summary>
		/// The technology of these settings; None when signing and encryption are disabled.
		/// </summary>
		public abstract CryptographicTechnologyPreference Technology { get; }
	}
}
