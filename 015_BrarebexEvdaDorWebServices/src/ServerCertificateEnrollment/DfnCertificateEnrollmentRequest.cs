/*
 * Enrollment request that holds a signed certificate request on top of the shared enrollment
 * fields.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	// ReSharper disable once UnusedMember.Global
	public class DfnCertificateEnrollmentRequest : CertificateEnrollmentRequest
	{
		public byte[] SignedCertificateRequest { get; set; }

		public DfnCertificateEnrollmentRequest(Guid providerId, [NotNull] string subjectDistinguishedName, [NotNull] EmailAddress mailAddress, bool publishToOpenKeys, byte[] signedCertificateRequest)
			: base(providerId, subjectDistinguishedName, mailAddress, publishToOpenKeys)
		{
			// Stored as passed with no null check, so this property can be null.
			SignedCertificateRequest = signedCertificateRequest;
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so instances only carry data.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
