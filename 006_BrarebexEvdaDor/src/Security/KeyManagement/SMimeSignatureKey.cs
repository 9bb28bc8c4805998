using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The certificates an S/MIME signature of one sender is made with: the signing certificate
	/// (with private key), the sender's encryption certificate, if any, and the chain certificates
	/// sent along with the signature.
	/// </summary>
	public sealed class SMimeSignatureKey
	{
		public SMimeSignatureKey([NotNull] X509Certificate2 signatureCertificate, [CanBeNull] X509Certificate2 encryptionCertificate, [CanBeNull] IEnumerable<X509Certificate2> chainCertificates)
		{
			SignatureCertificate = signatureCertificate ?? throw new ArgumentNullException(nameof(signatureCertificate));
			EncryptionCertificate = encryptionCertificate;
			ChainCertificates = chainCertificates?.Execute() ?? Enumerable.Empty<X509Certificate2>();
		}

		[NotNull]
		public X509Certificate2 SignatureCertificate { get; }

		/// <summary>
		/// The encryption certificate is announced in the signed attributes so that the
		/// recipient can answer encrypted; null when the sender has none.
		/// </summary>
		[CanBeNull]
		public X509Certificate2 EncryptionCertificate { get; }

		[NotNull]
		public IEnumerable<X509Certificate2> ChainCertificates { get; }
	}
}
