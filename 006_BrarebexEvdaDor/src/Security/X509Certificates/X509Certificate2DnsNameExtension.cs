using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Org.BouncyCastle.Asn1;
using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;

namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// Extensions of <see cref="X509Certificate2"/> for server certificates.
	/// </summary>
	public static class X509Certificate2DnsNameExtension
	{
		private const string SubjectAlternativeNameOid = "2.5.29.17";

		/// <summary>
		/// Returns the host names a certificate is issued for: the dNSName entries of its subject
		/// alternative name, then the common name of its subject. Each name appears once.
		/// </summary>
		[NotNull]
		public static IReadOnlyCollection<string> GetAssociatedDnsNames([NotNull] this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			string commonName = certificate.GetNameInfo(X509NameType.SimpleName, false);

			return GetSubjectAlternativeDnsNames(certificate)
				.Concat(string.IsNullOrEmpty(commonName) ? Enumerable.Empty<string>() : new[] { commonName })
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToList();
		}

		private static IEnumerable<string> GetSubjectAlternativeDnsNames(X509Certificate2 certificate)
		{
			X509Extension extension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid?.Value == SubjectAlternativeNameOid);
			if (extension == null || extension.RawData.Length == 0)
			{
				return Enumerable.Empty<string>();
			}

			try
			{
				return GeneralNames.GetInstance(extension.RawData).GetNames()
					.Where(name => name.TagNo == GeneralName.DnsName)
					.Select(name => DerIA5String.GetInstance(name.Name).GetString())
					.ToList();
			}
			catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
			{
				// An extension that cannot be read contributes no names.
				return Enumerable.Empty<string>();
			}
		}
	}
}
