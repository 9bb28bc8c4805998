/*
 * Enrollment request that adds a common name and signed certificate request bytes to the shared
 * enrollment fields; both are read-only after construction.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	public sealed class DigiCertCertificateEnrollmentRequest : CertificateEnrollmentRequest
	{
		/// <summary>
		/// Not checked for null, so it may be null.
		/// </summary>
		public string CommonName { get; }

		public byte[] SignedCertificateRequest { get; }

		public DigiCertCertificateEnrollmentRequest(Guid providerId, [NotNull] string subjectDistinguishedName, [NotNull] EmailAddress emailAddress, string commonName, bool publishToOpenKeys, byte[] signedCertificateRequest)
			: base(providerId, subjectDistinguishedName, emailAddress, publishToOpenKeys)
		{
			CommonName = commonName;
			// A null request throws ArgumentNullException once the base checks have passed.
			SignedCertificateRequest = signedCertificateRequest ?? throw new ArgumentNullException(nameof(signedCertificateRequest));
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so this request only carries its values.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
