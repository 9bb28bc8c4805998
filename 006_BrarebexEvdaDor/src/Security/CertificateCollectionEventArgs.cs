/*
 * Event data that carries a fixed snapshot of the certificates that were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Names the certificates that were added.
	/// </summary>
	public class CertificateCollectionEventArgs : EventArgs
	{
		public CertificateCollectionEventArgs(IEnumerable<X509Certificate2> certificates)
		{
			// The sequence is enumerated once into a new list. A null sequence makes ToList throw
			// ArgumentNullException.
			Certificates = certificates.ToList();
		}

		public IReadOnlyList<X509Certificate2> Certificates { get; }
	}
}
