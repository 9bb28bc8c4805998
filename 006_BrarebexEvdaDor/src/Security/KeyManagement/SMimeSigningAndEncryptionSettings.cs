using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using InfiniTec.Collection.Generic;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// S/MIME for one recipient: the recipient's encryption certificates (none means signing only)
	/// and the algorithms; a null algorithm leaves the choice to the defaults.
	/// </summary>
	public sealed class SMimeSigningAndEncryptionSettings : SigningAndEncryptionSettings
	{
		public SMimeSigningAndEncryptionSettings(IEnumerable<X509Certificate2> encryptionCertificates, EncryptionAlgorithm? encryptionAlgorithm, MessageIntegrityCheckAlgorithm? signatureAlgorithm, RsaEncryptionPadding? encryptionPadding, RsaSignaturePadding? signaturePadding, bool areAlgorithmsPinned = false)
		{
			EncryptionCertificates = encryptionCertificates?.MaterializeIfRequired() ?? new X509Certificate2[0];
			EncryptionAlgorithm = encryptionAlgorithm;
			SignatureAlgorithm = signatureAlgorithm;
			EncryptionPadding = encryptionPadding;
			SignaturePadding = signaturePadding;
			AreAlgorithmsPinned = areAlgorithmsPinned;
		}

		/// <summary>
		/// Signing only, with the default algorithms.
		/// </summary>
		public static SMimeSigningAndEncryptionSettings Default { get; } = new SMimeSigningAndEncryptionSettings(null, null, null, null, null);

		public override CryptographicTechnologyPreference Technology => CryptographicTechnologyPreference.Smime;

		public IEnumerable<X509Certificate2> EncryptionCertificates { get; }

		public bool CanEncrypt => EncryptionCertificates.Any();

		public EncryptionAlgorithm? EncryptionAlgorithm { get; }

		public MessageIntegrityCheckAlgorithm? SignatureAlgorithm { get; }

		public RsaEncryptionPadding? EncryptionPadding { get; }

		public RsaSignaturePadding? SignaturePadding { get; }

		/// <summary>
		/// Pinned algorithms were set by an administrator and are not replaced by those learned from
		/// the partner's mails.
		/// </summary>
		public bool AreAlgorithmsPinned { get; }
	}
}
