/*
 * Enrollment request that carries a signed certificate request for a provider, on top of the
 * shared enrollment fields.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	public sealed class DTrustCertificateEnrollmentRequest : CertificateEnrollmentRequest
	{
		public byte[] SignedCertificateRequest { get; set; }

		public DTrustCertificateEnrollmentRequest(Guid providerId, [NotNull] string subjectDistinguishedName, [NotNull] EmailAddress mailAddress, bool publishToOpenKeys, byte[] signedCertificateRequest)
			: base(providerId, subjectDistinguishedName, mailAddress, publishToOpenKeys)
		{
			// A null signed request throws, so this property holds bytes from construction onward.
			SignedCertificateRequest = signedCertificateRequest ?? throw new ArgumentNullException(nameof(signedCertificateRequest));
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so this request cannot be run through
		/// Execute and only carries data.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
