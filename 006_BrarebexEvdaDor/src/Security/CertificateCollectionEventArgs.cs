using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Security
{
	public sealed class CertificateCollectionEventArgs : EventArgs
	{
		public CertificateCollectionEventArgs(IEnumerable<X509Certificate2> certificates)
		{
			Certificates = certificates.MaterializeOrEmpty();
		}

		public IReadOnlyCollection<X509Certificate2> Certificates { get; }
	}
}
