namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The keys a sender signs with: the active PGP signing key and the S/MIME signature key;
	/// either may be null.
	/// </summary>
	public sealed class SenderSignatureAndEncryptionSettings
	{
		public SenderSignatureAndEncryptionSettings(IPgpKey pgpSignatureKey, SMimeSignatureKey smimeSignatureKey)
		{
			PgpSignatureKey = pgpSignatureKey;
			SMimeSignatureKey = smimeSignatureKey;
		}

		public IPgpKey PgpSignatureKey { get; }

		public SMimeSignatureKey SMimeSignatureKey { get; }
	}
}
