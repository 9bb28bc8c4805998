/*
 * Pairs an X.509 certificate with the store location and store id it was found in.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// An X.509 certificate found in a store.
	/// </summary>
	public class X509CertificateData : CertificateData
	{
		public X509CertificateData(X509Certificate2 certificate, CertificateStoreLocation storeLocation, CertificateStoreId storeId)
			: base(storeLocation, storeId)
		{
			// A null certificate throws. The base constructor has already run by then.
			Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
		}

		public X509Certificate2 Certificate { get; }

		/// <summary>
		/// Reads the thumbprint from the certificate each time it is called.
		/// </summary>
		public override string Thumbprint => Certificate.Thumbprint;
	}
}
