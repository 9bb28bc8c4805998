// Stand-in written by helper "cert" while PgpKey.cs (owned by "pgp") is not built: it declares only the members the
// certificate stores and CertificateService call, and refuses every PGP operation. Delete this file when PgpKey.cs is built.
using System;
using System.Collections.Generic;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
	internal class PgpKey : IPgpKey
	{
		private const string NotBuilt = "PGP keys need PgpKey.cs, which is not built yet.";

		public PgpKey(byte[] publicKey, byte[] privateKey, string encryptionKey = null)
		{
			throw new NotSupportedException(NotBuilt);
		}

		public PgpKeyDescription KeyInfo => throw new NotSupportedException(NotBuilt);

		public byte[] SerializedPublicKey => throw new NotSupportedException(NotBuilt);

		public byte[] SerializedPrivateKey => throw new NotSupportedException(NotBuilt);

		public void ReplaceAdditionalIdentities(IEnumerable<EmailAddressWithDisplayName> identities) => throw new NotSupportedException(NotBuilt);

		public byte[] SerializeToDatabase(ISecureDataService secureDataService) => throw new NotSupportedException(NotBuilt);

		public static PgpKey ParseFromDatabase(byte[] buffer, ISecureDataService secureDataService) => throw new NotSupportedException(NotBuilt);

		public static PgpKey Create(PgpKeyCreationInfo info) => throw new NotSupportedException(NotBuilt);

		public static SerializedPgpKey Export(IEnumerable<IPgpKey> keys, KeyExportOption keyExportOption, string password) => throw new NotSupportedException(NotBuilt);
	}
}
