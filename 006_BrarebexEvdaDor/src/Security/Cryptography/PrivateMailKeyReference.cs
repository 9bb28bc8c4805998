/*
 * A key reference for an internal user. It adds two flags for whether the key is the active
 * encryption key and the active signing key, and points the base class at the private store.
 */
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A key of an internal user with its active flags.
	/// </summary>
	public sealed class PrivateMailKeyReference : MailKeyReference
	{
		public PrivateMailKeyReference([NotNull] string thumbprint, bool isActiveEncryptionKey, bool isActiveSigningKey, KeyType keyType, [NotNull] ICertificateService certificateService)
			: base(thumbprint, keyType, certificateService)
		{
			IsActiveEncryptionKey = isActiveEncryptionKey;
			IsActiveSigningKey = isActiveSigningKey;
		}

		public bool IsActiveEncryptionKey { get; }

		public bool IsActiveSigningKey { get; }

		/// <summary>
		/// Fixed to the private store for every instance of this type.
		/// </summary>
		protected override CertificateStoreId StoreId => CertificateStoreId.Private;
	}
}
