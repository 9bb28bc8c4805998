using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.MessageTracking;
using Brarebex.Net;
using Xunit;

namespace Security.Tests.Cryptography
{
	public class SMimeSignatureValidationResultTests
	{
		/// <summary>
		/// The signer's addresses come from the rfc822Name entries of the subject alternative name
		/// and from the E attribute of the subject ("," separates several addresses).
		/// </summary>
		[Theory]
		[InlineData("CN=Alice", "alice@example.com", SMimeSignerAddressMatching.ExactMatch)]
		[InlineData("CN=Alice", "ALICE@Example.COM", SMimeSignerAddressMatching.ExactMatch)]
		[InlineData("CN=Alice, E=alice@example.com", "", SMimeSignerAddressMatching.ExactMatch)]
		[InlineData("CN=Team", "team@example.com,alice@example.com", SMimeSignerAddressMatching.ExactMatch)]
		[InlineData("CN=Bob, E=bob@example.com", "", SMimeSignerAddressMatching.DomainMatch)]
		[InlineData("CN=Bob", "bob@example.com", SMimeSignerAddressMatching.DomainMatch)]
		[InlineData("CN=Carol, E=carol@other.org", "carol@other.org", SMimeSignerAddressMatching.NoMatch)]
		[InlineData("CN=Nobody", "", SMimeSignerAddressMatching.NoMatch)]
		public void VerifySignatureAddressMatchingComparesTheSenderWithTheSignersAddresses(string subject, string alternativeNames, SMimeSignerAddressMatching expected)
		{
			// An empty string means no alternative names; Split would otherwise yield one empty
			// address.
			string[] addresses = alternativeNames.Length == 0 ? new string[0] : alternativeNames.Split(',');
			X509Certificate2 certificate = TestCertificates.CreateMailCertificate(subject, X509KeyUsageFlags.DigitalSignature, addresses);
			// A first signer with no certificate and a partial chain comes before the real one,
			// and the expected grade still comes from the signer that carries the certificate.
			var result = new SMimeSignatureValidationResult(SignatureStatus.Valid,
				new[] { new SMimeSignerInfo(null, null, X509ChainStatusFlags.PartialChain), new SMimeSignerInfo(certificate, null, X509ChainStatusFlags.NoError) }, null, new byte[32]);

			result.VerifySignatureAddressMatching(EmailAddress.Parse("alice@example.com"), SignerAddressMatchingMode.RequireExactMatch);

			Assert.Equal(expected, result.ActualAddressMatching);
			// The required level is reported separately from the actual one.
			Assert.Equal(SMimeSignerAddressMatching.RequireExactMatch, result.RequiredAddressMatching);
		}
	}
}
