using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Security.Tests.Cryptography
{
	/// <summary>
	/// A self-signed CA and mail certificates issued by it. Mono 6.8 has no CertificateRequest, so
	/// they are made with BouncyCastle, which the library references.
	/// </summary>
	internal static class TestCertificates
	{
		// Mono's PKCS#12 export loses an RSA private key whose private exponent is a byte shorter than the modulus
		// (one random key in about twenty), so a certificate's key came back missing after a save; the tests take a
		// key whose exponent has full length.
		private static readonly AsymmetricCipherKeyPair Key = Enumerable.Range(0, int.MaxValue)
			.Select(_ => new RsaKeyPairGenerator().Let(g => g.Init(new KeyGenerationParameters(new SecureRandom(), 2048))).GenerateKeyPair())
			.First(key => ((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)key.Private).Exponent.BitLength > 2040);
		private static readonly X509Name CaName = new X509Name("CN=Test Mail CA, O=Security Tests");

		public static X509Certificate2 CreateCa() => Issue(CaName, 1, g => g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true)));

		/// <summary>An e-mail protection certificate; keyUsage null leaves the key usage extension out.</summary>
		public static X509Certificate2 CreateMailCertificate(string subject, X509KeyUsageFlags? keyUsage, params string[] mailAddresses)
		{
			return Issue(new X509Name(subject), 0x01020304, g =>
			{
				if (keyUsage != null)
				{
					// X509KeyUsageFlags has the bit values of BouncyCastle's KeyUsage.
					g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage((int)keyUsage.Value));
				}

				g.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_emailProtection));
				if (mailAddresses.Length > 0)
				{
					g.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(mailAddresses.Select(a => new GeneralName(GeneralName.Rfc822Name, a)).ToArray()));
				}
			});
		}

		/// <summary>
		/// The mail certificate of <see cref="CreateMailCertificate"/> with its private key, read from a PKCS#12 container.
		/// </summary>
		public static X509Certificate2 CreateMailCertificateWithPrivateKey(string subject, params string[] mailAddresses)
		{
			X509Certificate2 certificate = CreateMailCertificate(subject, X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, mailAddresses);
			var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
			var entry = new Org.BouncyCastle.Pkcs.X509CertificateEntry(new X509CertificateParser().ReadCertificate(certificate.RawData));
			store.SetKeyEntry("key", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(Key.Private), new[] { entry });
			using (var buffer = new System.IO.MemoryStream())
			{
				store.Save(buffer, "pfx".ToCharArray(), new SecureRandom());
				return new X509Certificate2(buffer.ToArray(), "pfx", X509KeyStorageFlags.Exportable);
			}
		}

		private static X509Certificate2 Issue(X509Name subject, long serialNumber, Action<X509V3CertificateGenerator> addExtensions)
		{
			var generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(BigInteger.ValueOf(serialNumber));
			generator.SetIssuerDN(CaName);
			generator.SetSubjectDN(subject);
			generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
			generator.SetPublicKey(Key.Public);
			addExtensions(generator);
			return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Key.Private)).GetEncoded());
		}

		private static T Let<T>(this T value, Action<T> action)
		{
			action(value);
			return value;
		}
	}
}
