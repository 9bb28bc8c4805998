using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.Net;

using Org.BouncyCastle.Asn1;
using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;

namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// Extensions of <see cref="X509Certificate2"/> for mail certificates.
	/// </summary>
	public static partial class X509Certificate2Extension
	{
		private const string SubjectAlternativeNameOid = "2.5.29.17";

		/// <summary>
		/// Returns the mail addresses a certificate is issued for: the rfc822Name entries of its
		/// subject alternative name, then the E attribute of its subject. Each address appears once;
		/// values that are no valid address are skipped.
		/// </summary>
		[NotNull]
		public static IReadOnlyCollection<EmailAddress> GetAssociatedEmailAddresses([NotNull] this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			var result = new List<EmailAddress>();
			foreach (string candidate in GetSubjectAlternativeMailNames(certificate).Concat(GetSubjectMailNames(certificate)))
			{
				if (EmailAddress.TryParse(candidate, out EmailAddress address) && address.LocalPart.Length != 0 && !result.Contains(address))
				{
					result.Add(address);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the name of the certificate's holder: the common name of its subject, or, without
		/// one, the first other name the subject or alternative name gives.
		/// </summary>
		[NotNull]
		public static string GetDisplayName([NotNull] this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			return certificate.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
		}

		private static IEnumerable<string> GetSubjectAlternativeMailNames(X509Certificate2 certificate)
		{
			X509Extension extension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid?.Value == SubjectAlternativeNameOid);
			if (extension == null || extension.RawData.Length == 0)
			{
				return Enumerable.Empty<string>();
			}

			try
			{
				return GeneralNames.GetInstance(extension.RawData).GetNames()
					.Where(name => name.TagNo == GeneralName.Rfc822Name)
					.Select(name => DerIA5String.GetInstance(name.Name).GetString())
					.ToList();
			}
			catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
			{
				// An extension that cannot be read contributes no names.
				return Enumerable.Empty<string>();
			}
		}

		private static IEnumerable<string> GetSubjectMailNames(X509Certificate2 certificate)
		{
			return GetSubjectMailNames(certificate.SubjectName);
		}

		private static IEnumerable<string> GetSubjectMailNames(X500DistinguishedName subjectName)
		{
			string decoded = subjectName.Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes);
			return decoded.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(line => line.Trim())
				.Where(line => line.StartsWith("E=", StringComparison.OrdinalIgnoreCase))
				.Select(line => line.Substring(2).Trim());
		}
	}
}
