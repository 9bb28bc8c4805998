using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security.Cryptography;

namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// Tells what a certificate is for, from its basic constraints, key usage and extended key usage.
	/// </summary>
	public static class X509Certificate2KeyUsageExtension
	{
		private const string EmailProtectionOid = "1.3.6.1.5.5.7.3.4";
		private const string AnyExtendedKeyUsageOid = "2.5.29.37.0";

		/// <summary>
		/// A CA certificate is a root when it is self-issued, otherwise an intermediate; every other
		/// certificate is personal.
		/// </summary>
		public static CertificateType GetCertificateType([NotNull] this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			var basicConstraints = certificate.Extensions.OfType<X509BasicConstraintsExtension>().FirstOrDefault();
			if (basicConstraints == null || !basicConstraints.CertificateAuthority)
			{
				return CertificateType.Personal;
			}

			return certificate.SubjectName.RawData.SequenceEqual(certificate.IssuerName.RawData) ? CertificateType.Root : CertificateType.Intermediate;
		}

		/// <summary>
		/// A personal certificate for mail protection whose key may encipher keys.
		/// </summary>
		public static bool IsEmailEncryptionCertificate([NotNull] this X509Certificate2 certificate)
		{
			return IsEmailCertificate(certificate, X509KeyUsageFlags.KeyEncipherment);
		}

		/// <summary>
		/// A personal certificate for mail protection whose key may sign.
		/// </summary>
		public static bool IsEmailSigningCertificate([NotNull] this X509Certificate2 certificate)
		{
			return IsEmailCertificate(certificate, X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation);
		}

		/// <summary>
		/// A missing key usage or extended key usage extension allows every use.
		/// </summary>
		private static bool IsEmailCertificate(X509Certificate2 certificate, X509KeyUsageFlags anyOfUsages)
		{
			if (certificate.GetCertificateType() != CertificateType.Personal)
			{
				return false;
			}

			var keyUsage = certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
			if (keyUsage != null && (keyUsage.KeyUsages & anyOfUsages) == X509KeyUsageFlags.None)
			{
				return false;
			}

			var extendedKeyUsage = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
			return extendedKeyUsage == null || extendedKeyUsage.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>().Any(oid => oid.Value == EmailProtectionOid || oid.Value == AnyExtendedKeyUsageOid);
		}
	}
}
