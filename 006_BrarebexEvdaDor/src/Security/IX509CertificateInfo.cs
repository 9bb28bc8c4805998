/*
 * Read-only view of one certificate and the fields the certificate store filters read. Each
 * property exposes a single field, so filters can read them without parsing the certificate again.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using Brarebex.Net;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A certificate with the fields the store filters read, taken from it once.
	/// </summary>
	public interface IX509CertificateInfo
	{
		X509Certificate2 Certificate { get; }

		string Thumbprint { get; }

		string Subject { get; }

		string Issuer { get; }

		Asn1X500DistinguishedName IssuerName { get; }

		/// <summary>
		/// Alternative names as a read-only collection.
		/// </summary>
		IReadOnlyCollection<ISubjectAlternativeName> AlternativeNames { get; }

		string SubjectKeyIdentifier { get; }

		string SerialNumber { get; }

		X509EnhancedKeyUsageExtension EnhancedKeyUsage { get; }

		X509KeyUsageFlags KeyUsage { get; }

		bool HasPrivateKey { get; }

		/// <summary>
		/// The email addresses tied to the certificate, as a lazy sequence.
		/// </summary>
		IEnumerable<EmailAddress> AssociatedMailAddresses { get; }

		/// <summary>
		/// NotAfter and NotBefore bound the validity period of the certificate.
		/// </summary>
		DateTime NotAfter { get; }

		DateTime NotBefore { get; }
	}
}
