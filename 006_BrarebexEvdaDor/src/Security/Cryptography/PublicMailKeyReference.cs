/*
 * A partner's public key reference. It adds nothing to the base but the fixed public store.
 */
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A public key of a partner.
	/// </summary>
	public sealed class PublicMailKeyReference : MailKeyReference
	{
		public PublicMailKeyReference([NotNull] string thumbprint, KeyType keyType, [NotNull] ICertificateService certificateService)
			: base(thumbprint, keyType, certificateService)
		{
		}

		/// <summary>
		/// Every instance points at the public store.
		/// </summary>
		protected override CertificateStoreId StoreId => CertificateStoreId.Public;
	}
}
