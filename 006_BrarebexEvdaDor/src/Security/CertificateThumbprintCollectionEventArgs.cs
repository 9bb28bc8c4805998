using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Security
{
	public sealed class CertificateThumbprintCollectionEventArgs : EventArgs
	{
		public CertificateThumbprintCollectionEventArgs(IEnumerable<string> thumbprints, CertificateStoreId storeId)
		{
			Thumbprints = thumbprints.MaterializeOrEmpty();
			StoreId = storeId;
		}

		public IReadOnlyCollection<string> Thumbprints { get; }

		/// <summary>
		/// The store the certificates or keys were removed from.
		/// </summary>
		public CertificateStoreId StoreId { get; }
	}
}
