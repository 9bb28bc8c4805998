using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A PGP key found in a store.
	/// </summary>
	public class PgpKeyData : CertificateData
	{
		public PgpKeyData(IPgpKey key, CertificateStoreLocation storeLocation, CertificateStoreId storeId)
			: base(storeLocation, storeId)
		{
			Key = key ?? throw new ArgumentNullException(nameof(key));
		}

		public IPgpKey Key { get; }

		public override string Thumbprint => Key.KeyInfo.Footprint;
	}
}
