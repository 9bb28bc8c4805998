using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The certificates and PGP keys an external lookup found for an address.
	/// </summary>
	public sealed class CryptographicKeyLookupResult
	{
		public CryptographicKeyLookupResult(IEnumerable<X509Certificate2> certificates, IEnumerable<SerializedPgpKey> pgpKeys)
		{
			Certificates = certificates.MaterializeOrEmpty();
			PgpKeys = pgpKeys.MaterializeOrEmpty();
		}

		public IReadOnlyCollection<X509Certificate2> Certificates { get; }

		public IReadOnlyCollection<SerializedPgpKey> PgpKeys { get; }
	}
}
