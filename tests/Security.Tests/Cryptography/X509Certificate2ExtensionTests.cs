/*
 * Checks root detection on a test CA and on its mail certificate, and checks that
 * ToX509Certificate4 keeps the leaf's version, serial number, names, signature algorithm and
 * signature bytes.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.Security.Cryptography.Keys;
using Xunit;

namespace Security.Tests.Cryptography
{
	public class X509Certificate2ExtensionTests
	{
		[Fact]
		public void RootIsTheSelfIssuedCaAndTheCertificate4KeepsTheEncodedParts()
		{
			X509Certificate2 ca = TestCertificates.CreateCa();
			X509Certificate2 leaf = TestCertificates.CreateMailCertificate("CN=Alice, O=Security Tests", X509KeyUsageFlags.DigitalSignature, "alice@example.com");

			Assert.True(ca.IsRootCertificate());
			Assert.False(leaf.IsRootCertificate());

			X509Certificate4 converted = leaf.ToX509Certificate4();
			Assert.Equal(3, converted.Version);
			Assert.Equal("01020304", converted.SerialNumber);
			// The leaf's issuer name equals the CA's subject name byte for byte.
			Assert.Equal(ca.SubjectName.RawData, converted.IssuerName.RawData);
			Assert.Equal(leaf.SubjectName.RawData, converted.SubjectName.RawData);
			Assert.Equal(leaf.SignatureAlgorithm.Value, converted.SignatureAlgorithm.Oid);
			// The signature value ends the DER encoding, so its 256 bytes are the last bytes of
			// RawData.
			Assert.Equal(leaf.RawData.Skip(leaf.RawData.Length - 256), converted.GetSignature());
		}
	}
}
