namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The recipient gets neither a signed nor an encrypted mail.
	/// </summary>
	public sealed class SigningAndEncryptionDisabled : SigningAndEncryptionSettings
	{
		private SigningAndEncryptionDisabled()
		{
		}

		public static SigningAndEncryptionDisabled Default { get; } = new SigningAndEncryptionDisabled();

		public override CryptographicTechnologyPreference Technology => CryptographicTechnologyPreference.None;
	}
}
