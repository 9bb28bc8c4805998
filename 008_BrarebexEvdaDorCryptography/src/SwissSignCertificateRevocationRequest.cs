/*
 * SwissSign revocation request that names the certificate by issuer and serial number, next to the
 * subject name passed to the base.
 */
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
	public class SwissSignCertificateRevocationRequest : CertificateRevocationRequest
	{
		[NotNull]
		public string Issuer { get; }

		[NotNull]
		public string SerialNumber { get; }

		public SwissSignCertificateRevocationRequest([NotNull] string subjectDistinguishedName, [NotNull] string issuer, [NotNull] string serialNumber)
			: base(subjectDistinguishedName)
		{
			Issuer = issuer;
			SerialNumber = serialNumber;
		}

		/// <summary>
		/// Same swissSign type name as the SwissSign enrollment request.
		/// </summary>
		protected internal override string TypeName => "swissSign";
	}
}
