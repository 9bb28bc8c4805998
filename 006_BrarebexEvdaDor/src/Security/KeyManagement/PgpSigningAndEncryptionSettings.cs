using System.Collections.Generic;
using System.Linq;

using InfiniTec.Collection.Generic;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// PGP for one recipient: the recipient's encryption keys (none means signing only) and the
	/// algorithms; a null algorithm leaves the choice to the defaults.
	/// </summary>
	public sealed class PgpSigningAndEncryptionSettings : SigningAndEncryptionSettings
	{
		public PgpSigningAndEncryptionSettings(IEnumerable<IPgpKey> encryptionKeys, EncryptionAlgorithm? encryptionAlgorithm, MessageIntegrityCheckAlgorithm? signatureAlgorithm, bool areAlgorithmsPinned = false)
		{
			EncryptionKeys = encryptionKeys?.MaterializeIfRequired() ?? new IPgpKey[0];
			EncryptionAlgorithm = encryptionAlgorithm;
			SignatureAlgorithm = signatureAlgorithm;
			AreAlgorithmsPinned = areAlgorithmsPinned;
		}

		/// <summary>
		/// Signing only, with the given hash algorithm.
		/// </summary>
		public PgpSigningAndEncryptionSettings(MessageIntegrityCheckAlgorithm signatureAlgorithm)
			: this(null, null, signatureAlgorithm)
		{
		}

		/// <summary>
		/// Signing only, with the default algorithms.
		/// </summary>
		public static PgpSigningAndEncryptionSettings Default { get; } = new PgpSigningAndEncryptionSettings(null, null, null);

		public override CryptographicTechnologyPreference Technology => CryptographicTechnologyPreference.Pgp;

		public IEnumerable<IPgpKey> EncryptionKeys { get; }

		public bool CanEncrypt => EncryptionKeys.Any();

		public EncryptionAlgorithm? EncryptionAlgorithm { get; }

		public MessageIntegrityCheckAlgorithm? SignatureAlgorithm { get; }

		public bool AreAlgorithmsPinned { get; }
	}
}
