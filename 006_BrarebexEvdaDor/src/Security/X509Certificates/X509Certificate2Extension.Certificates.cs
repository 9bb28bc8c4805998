using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using JetBrains.Annotations;

using Brarebex.Net;

using Org.BouncyCastle.Asn1;
using AccessDescription = Org.BouncyCastle.Asn1.X509.AccessDescription;
using AuthorityInformationAccess = Org.BouncyCastle.Asn1.X509.AuthorityInformationAccess;
using CrlDistPoint = Org.BouncyCastle.Asn1.X509.CrlDistPoint;
using DistributionPointName = Org.BouncyCastle.Asn1.X509.DistributionPointName;
using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;

namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// The members of <see cref="X509Certificate2Extension"/> the certificate stores use.
	/// </summary>
	public static partial class X509Certificate2Extension
	{
		private const string CrlDistributionPointsOid = "2.5.29.31";
		private const string AuthorityInformationAccessOid = "1.3.6.1.5.5.7.1.1";
		private const string OcspAccessMethodOid = "1.3.6.1.5.5.7.48.1";

		/// <summary>
		/// Returns the subject alternative name extension, or null when the certificate has none.
		/// </summary>
		[CanBeNull]
		public static X509SubjectAlternativeName GetSubjectAlternativeName([NotNull] this X509Certificate2 certificate)
		{
			X509Extension extension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid?.Value == X509SubjectAlternativeName.Oid);
			return extension == null || extension.RawData.Length == 0 ? null : new X509SubjectAlternativeName(extension.RawData);
		}

		/// <summary>
		/// Returns the mail addresses of the rfc822Name entries of the extension (which may be null), then of the E attribute of the
		/// subject; each address once.
		/// </summary>
		[NotNull]
		public static IReadOnlyCollection<EmailAddress> GetEmailAddresses([CanBeNull] this X509SubjectAlternativeName subjectAlternativeName, [NotNull] X500DistinguishedName subjectName)
		{
			IEnumerable<string> alternativeNames = subjectAlternativeName?.Names.Where(n => n.Type == GeneralName.Rfc822Name).Select(n => n.Value) ?? Enumerable.Empty<string>();

			var result = new List<EmailAddress>();
			foreach (string candidate in alternativeNames.Concat(GetSubjectMailNames(subjectName)))
			{
				if (EmailAddress.TryParse(candidate, out EmailAddress address) && address.LocalPart.Length != 0 && !result.Contains(address))
				{
					result.Add(address);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the subject key identifier in upper case hex, or null when the certificate has none.
		/// </summary>
		[CanBeNull]
		public static string GetSubjectKeyIdentifier([NotNull] X509Certificate2 certificate)
		{
			return certificate.Extensions.OfType<X509SubjectKeyIdentifierExtension>().FirstOrDefault()?.SubjectKeyIdentifier?.ToUpperInvariant();
		}

		[CanBeNull]
		public static X509EnhancedKeyUsageExtension GetEnhancedKeyUsageExtension([NotNull] X509Certificate2 certificate)
		{
			return certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
		}

		/// <summary>
		/// Returns the key usages, <see cref="X509KeyUsageFlags.None"/> when the certificate has no key usage extension.
		/// </summary>
		public static X509KeyUsageFlags GetKeyUsage([NotNull] X509Certificate2 certificate)
		{
			return certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault()?.KeyUsages ?? X509KeyUsageFlags.None;
		}

		/// <summary>
		/// Determines whether the extension lists every one of the purposes.
		/// </summary>
		public static bool HasAll([NotNull] this X509EnhancedKeyUsageExtension extension, [NotNull] IEnumerable<Oid> purposes)
		{
			HashSet<string> usages = new HashSet<string>(extension.EnhancedKeyUsages.Cast<Oid>().Select(o => o.Value));
			return purposes.All(p => usages.Contains(p.Value));
		}

		/// <summary>
		/// Returns the HTTP, LDAP ... addresses of the CRL distribution points and the OCSP responders of the certificate.
		/// </summary>
		[NotNull]
		public static IEnumerable<Uri> GetCrlDistributionPointsAndOcspEndpoints([NotNull] this X509Certificate2 certificate)
		{
			var result = new List<Uri>();

			byte[] crlDistributionPoints = GetExtensionValue(certificate, CrlDistributionPointsOid);
			if (crlDistributionPoints != null)
			{
				foreach (var point in CrlDistPoint.GetInstance(Asn1Object.FromByteArray(crlDistributionPoints)).GetDistributionPoints())
				{
					if (point.DistributionPointName?.Type == DistributionPointName.FullName)
					{
						AddUris(result, GeneralNames.GetInstance(point.DistributionPointName.Name).GetNames());
					}
				}
			}

			byte[] authorityInformationAccess = GetExtensionValue(certificate, AuthorityInformationAccessOid);
			if (authorityInformationAccess != null)
			{
				AddUris(result, AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(authorityInformationAccess)).GetAccessDescriptions()
					.Where(d => d.AccessMethod.Id == OcspAccessMethodOid)
					.Select(d => d.AccessLocation));
			}

			return result;
		}

		private static void AddUris(List<Uri> result, IEnumerable<GeneralName> names)
		{
			foreach (GeneralName name in names.Where(n => n.TagNo == GeneralName.UniformResourceIdentifier))
			{
				if (Uri.TryCreate(DerIA5String.GetInstance(name.Name).GetString(), UriKind.Absolute, out Uri uri))
				{
					result.Add(uri);
				}
			}
		}

		private static byte[] GetExtensionValue(X509Certificate2 certificate, string oid)
		{
			X509Extension extension = certificate.Extensions.Cast<X509Extension>().FirstOrDefault(e => e.Oid?.Value == oid);
			return extension == null || extension.RawData.Length == 0 ? null : extension.RawData;
		}

		/// <summary>
		/// Reads the private key once, so a key that cannot be used fails here.
		/// </summary>
		/// <exception cref="CryptographicException">The private key cannot be accessed.</exception>
		public static void VerifyPrivateKeyAccess([NotNull] this X509Certificate2 certificate)
		{
			AsymmetricAlgorithm key = certificate.GetRSAPrivateKey() ?? (AsymmetricAlgorithm)certificate.GetDSAPrivateKey() ?? certificate.GetECDsaPrivateKey();
			if (key == null)
			{
				throw new CryptographicException($"The private key of the certificate {certificate.Subject} (Thumbprint {certificate.Thumbprint}) cannot be accessed.");
			}

			key.Dispose();
		}

		/// <summary>
		/// Determines whether the private key lies on a smart card or another hardware device (a CryptoAPI container that says so).
		/// </summary>
		public static bool IsOnHardwareDevice([NotNull] this X509Certificate2 certificate)
		{
			return certificate.HasPrivateKey && certificate.PrivateKey is ICspAsymmetricAlgorithm csp && csp.CspKeyContainerInfo.HardwareDevice;
		}

		/// <summary>
		/// Determines whether the private key may be exported: keys in a CryptoAPI container say so, other keys are held in memory
		/// and may.
		/// </summary>
		public static bool IsPrivateKeyExportable([NotNull] this X509Certificate2 certificate)
		{
			if (!certificate.HasPrivateKey)
			{
				return false;
			}

			return !(certificate.PrivateKey is ICspAsymmetricAlgorithm csp) || csp.CspKeyContainerInfo.Exportable;
		}

		/// <summary>
		/// Sets the PIN of the private key container (a smart card), so the key can be used without asking for it.
		/// </summary>
		public static void SetPinForPrivateKey([NotNull] X509Certificate2 certificate, [NotNull] string pin)
		{
			if (!(certificate.PrivateKey is ICspAsymmetricAlgorithm csp))
			{
				throw new NotSupportedException($"The private key of the certificate {certificate.Thumbprint} is not in a CryptoAPI container and takes no PIN.");
			}

			var password = new SecureString();
			foreach (char c in pin)
			{
				password.AppendChar(c);
			}

			CspKeyContainerInfo info = csp.CspKeyContainerInfo;
			var parameters = new CspParameters(info.ProviderType, info.ProviderName, info.KeyContainerName)
			{
				KeyNumber = (int)info.KeyNumber,
				KeyPassword = password,
				Flags = CspProviderFlags.UseExistingKey | (info.MachineKeyStore ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags)
			};

			certificate.PrivateKey = new RSACryptoServiceProvider(parameters);
		}

		/// <summary>
		/// Lets the principals read the private key container of the certificate (a CryptoAPI container ACL).
		/// </summary>
		public static void GrantPrivateKeyAccessToPrincipal([NotNull] this X509Certificate2 certificate, [NotNull] IEnumerable<IdentityReference> principals)
		{
			if (!(certificate.PrivateKey is ICspAsymmetricAlgorithm csp))
			{
				throw new NotSupportedException($"The private key of the certificate {certificate.Thumbprint} is not in a CryptoAPI container.");
			}

			CspKeyContainerInfo info = csp.CspKeyContainerInfo;
			var parameters = new CspParameters(info.ProviderType, info.ProviderName, info.KeyContainerName)
			{
				KeyNumber = (int)info.KeyNumber,
				Flags = CspProviderFlags.UseExistingKey | (info.MachineKeyStore ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags),
				CryptoKeySecurity = info.CryptoKeySecurity
			};

			foreach (IdentityReference principal in principals)
			{
				parameters.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(principal, CryptoKeyRights.GenericRead, AccessControlType.Allow));
			}

			// Opening the container with the changed security writes it.
			using (new RSACryptoServiceProvider(parameters))
			{
			}
		}
	}
}
