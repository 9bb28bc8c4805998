/*
 * Decides which certificates pass a filter. FilterCertificates runs FilterCertificate over each
 * certificate info and yields the X509Certificate2 of those that pass. FilterCertificate applies
 * the filter's criteria in a fixed order and skips any criterion the filter leaves empty. It
 * returns false at the first criterion that fails, and the validity check comes last and decides
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
	internal abstract class CertificateStore
	{
		protected static IEnumerable<X509Certificate2> FilterCertificates([NotNull]X509CertificateFilter filter,
		                                                                  [NotNull]IEnumerable<IX509CertificateInfo> certificates,
		                                                                  [NotNull]Trace trace)
		{
			// Deferred LINQ: no certificate is checked or traced until the result is enumerated,
			// and each new enumeration runs every check again.
			return certificates.Where(c => FilterCertificate(filter, c, trace)).Select(e => e.Certificate);
		}

		protected static bool FilterCertificate([NotNull]X509CertificateFilter filter, [NotNull]IX509CertificateInfo certificate,
		                                        [NotNull]Trace trace)
		{
			trace.Verbose("Processing certificate {0} (Thumbprint {1})", certificate.Subject, certificate.Thumbprint);

			// Subject Pattern
			if (filter.SubjectDistinguishedName.IsNotNullOrEmpty())
			{
				// The subject must match the wildcard pattern first; the alternative names are
				// checked only after that.
				if (!certificate.Subject.MatchesWildcardPattern(filter.SubjectDistinguishedName))
				{
					return false;
				}

				// The names are read into a collection once so that Any and All below share one
				// enumeration. If the certificate has alternative names, at least one must match
				// the same pattern; an empty list adds no demand.
				IReadOnlyCollection<ISubjectAlternativeName> alternativeNames = certificate.AlternativeNames.MaterializeIfRequired();
				if (alternativeNames.Any() && alternativeNames.All(e => !e.Value.MatchesWildcardPattern(filter.SubjectDistinguishedName)))
				{
					return false;
				}
			}

			// Key Usages
			if (filter.RequiredKeyUsages != X509KeyUsageFlags.None &&
				(certificate.KeyUsage & filter.RequiredKeyUsages) == X509KeyUsageFlags.None)
			{
				// A certificate passes if it has any one of the required key usage bits, not all
				// of them; e.g. requiring DigitalSignature|KeyEncipherment accepts a certificate
				// that has only KeyEncipherment.
				return false;
			}

			// Private Keys
			if (filter.IsPrivateKeyRequired && !certificate.HasPrivateKey)
			{
				return false;
			}

			// Thumbprint
			if (filter.Thumbprint.IsNotNullOrEmpty() && !certificate.Thumbprint.MatchesWildcardPattern(filter.Thumbprint))
			{
				return false;
			}


			// Certificate Purpose
			if (filter.RequiredCertificatesPurposes.Any())
			{
				X509EnhancedKeyUsageExtension enhancedKeyUsage = certificate.EnhancedKeyUsage;
				// A certificate without an enhanced key usage extension is not rejected here; only
				// one that has the extension must list every required purpose.
				if (enhancedKeyUsage != null &&
					!enhancedKeyUsage.HasAll(filter.RequiredCertificatesPurposes))
				{
					return false;
				}
			}

			// Subject Key Identifier
			if (filter.SubjectKeyIdentifier.IsNotNullOrEmpty() &&
				!filter.SubjectKeyIdentifier.Equals(certificate.SubjectKeyIdentifier, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// Serial Number
			if (filter.SerialNumber.IsNotNullOrEmpty() &&
				!filter.SerialNumber.Equals(certificate.SerialNumber, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// Issuer Name
			if (filter.IssuerName != null && !certificate.IssuerName.IsEqualTo(filter.IssuerName))
			{
				return false;
			}

			// Custom Filters
			if (filter.CustomFilter != null && !filter.CustomFilter(certificate))
			{
				return false;
			}

			// Validity Checks
			return filter.Validity.Matches(certificate);
		}
	}
}
