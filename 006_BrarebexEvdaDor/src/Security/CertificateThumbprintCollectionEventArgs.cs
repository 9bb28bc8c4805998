using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Names the certificates or keys that were removed from a store.
	/// </summary>
	public class CertificateThumbprintCollectionEventArgs : EventArgs
	{
		public CertificateThumbprintCollectionEventArgs(IEnumerable<string> thumbprints, CertificateStoreId storeId)
		{
			Thumbprints = thumbprints.ToList();
			StoreId = storeId;
		}

		public IReadOnlyList<string> Thumbprints { get; }

		public CertificateStoreId StoreId { get; }
	}
}
