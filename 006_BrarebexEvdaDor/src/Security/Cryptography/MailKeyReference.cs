using System;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A key a key store maps to an address, by thumbprint (X.509) or footprint (PGP); the key
	/// itself is read from the certificate store of the key store on demand.
	/// </summary>
	public abstract class MailKeyReference
	{
		private readonly ICertificateService _CertificateService;

		protected MailKeyReference([NotNull] string thumbprint, KeyType keyType, [NotNull] ICertificateService certificateService)
		{
			Thumbprint = thumbprint ?? throw new ArgumentNullException(nameof(thumbprint));
			KeyType = keyType;
			_CertificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));
		}

		public string Thumbprint { get; }

		public KeyType KeyType { get; }

		/// <summary>
		/// The certificate store the referenced keys are kept in.
		/// </summary>
		protected abstract CertificateStoreId StoreId { get; }

		/// <summary>
		/// The referenced certificate, or null for a PGP key or a certificate no longer in the store.
		/// </summary>
		[CanBeNull]
		public X509Certificate2 GetCertificate()
		{
			return KeyType == KeyType.X509 ? _CertificateService.FindX509CertificateByThumbprint(Thumbprint, StoreId) : null;
		}

		/// <summary>
		/// The referenced PGP key, or null for a certificate or a key no longer in the store.
		/// </summary>
		[CanBeNull]
		public IPgpKey GetPgpKey()
		{
			return KeyType == KeyType.Pgp ? _CertificateService.FindPgpKeyByFootPrint(Thumbprint, StoreId) : null;
		}
	}
}
