// Smallest version written by helper "cert" so the certificate stores compile; the type belongs to "pgp".
using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Selects PGP keys by identity, footprint or key id. PGP keys are kept in the database stores only.
	/// </summary>
	[Serializable]
	public class PgpKeyFilter : CertificateFilter
	{
		public PgpKeyFilter(CertificateStoreIds storeIds)
			: base(storeIds, CertificateStoreLocations.Database)
		{
		}

		/// <summary>
		/// Gets or sets a pattern (with wildcards) for the identities.
		/// </summary>
		public string Name { get; set; }

		public string KeyId { get; set; }
	}
}
