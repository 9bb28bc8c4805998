using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// What an <see cref="ICertificateLookup"/> searches for.
	/// </summary>
	public class CertificateLookupQuery
	{
		public CertificateLookupMode Mode { get; set; }

		public X500DistinguishedName IssuerName { get; set; }

		public string IssuerSerialNumber { get; set; }

		public string SubjectKeyIdentifier { get; set; }
	}
}
