using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Security;
using Xunit;

namespace Security.Tests.Cryptography
{
	public class CertificateValidatorTests
	{
		/// <summary>
		/// certificateUsage "-" leaves the key usage extension out, "unreadable" gives one that cannot be decoded.
		/// </summary>
		[Theory]
		[InlineData("DigitalSignature", "DigitalSignature", true)]
		[InlineData("DigitalSignature, KeyEncipherment, NonRepudiation", "DigitalSignature, KeyEncipherment", true)]
		[InlineData("DigitalSignature", "DigitalSignature, KeyEncipherment", false)]
		[InlineData("KeyEncipherment", "DigitalSignature", false)]
		[InlineData("DigitalSignature", "None", true)]
		[InlineData("-", "KeyEncipherment", true)]
		[InlineData("unreadable", "None", true)]
		[InlineData("unreadable", "DigitalSignature", false)]
		public void TryValidateCertificateRejectsCertificatesLackingARequiredKeyUsage(string certificateUsage, string requiredUsage, bool accepted)
		{
			X509Certificate2 certificate = TestCertificates.CreateMailCertificate("CN=Alice", certificateUsage == "-" ? (X509KeyUsageFlags?)null : Parse(certificateUsage == "unreadable" ? "DigitalSignature" : certificateUsage));
			if (certificateUsage == "unreadable")
			{
				// Turns the BIT STRING in the key usage value into an OCTET STRING (the signature is not checked here).
				byte[] der = certificate.RawData, keyUsageValue = { 0x04, 0x04, 0x03, 0x02, 0x07, 0x80 };
				der[Enumerable.Range(0, der.Length).First(i => der.Skip(i).Take(6).SequenceEqual(keyUsageValue)) + 2] = 0x04;
				certificate = new X509Certificate2(der);
			}

			// The constructor opens crypt32 chain engine stores, which Mono does not have; the key
			// usage check runs before any chain is built.
			var validator = (CertificateValidator)FormatterServices.GetUninitializedObject(typeof(CertificateValidator));

			X509ChainStatusFlags result = X509ChainStatusFlags.NoError;
			// An accepted certificate goes on to build its chain, which fails here without an engine.
			Exception chainBuild = Record.Exception(() => result = validator.TryValidateCertificate(certificate, CertificateStoreLocation.LocalMachine, requiredKeyUsages: Parse(requiredUsage)));

			Assert.Equal(accepted, chainBuild?.StackTrace.Contains(nameof(CertificateValidator.GetValidationChain)) == true);
			Assert.Equal(accepted ? X509ChainStatusFlags.NoError : X509ChainStatusFlags.NotValidForUsage, result);
		}

		private static X509KeyUsageFlags Parse(string flags) => (X509KeyUsageFlags)Enum.Parse(typeof(X509KeyUsageFlags), flags);
	}
}
