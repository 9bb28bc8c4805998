/*
 * Abstract base for provider-specific enrollment requests. It adds a provider identifier and a
 * publishing flag to CertificateRequest, and the KnownType list lets these requests serialize
 * through the base type.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.WebServices.CertificateEnrollment;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	[KnownType(typeof(SwissSignCertificateEnrollmentRequest))]
	[KnownType(typeof(GlobalSignCertificateEnrollmentRequest))]
	[KnownType(typeof(DTrustCertificateEnrollmentRequest))]
	[KnownType(typeof(DfnCertificateEnrollmentRequest))]
	[KnownType(typeof(DigiCertCertificateEnrollmentRequest))]
	public abstract class CertificateEnrollmentRequest : CertificateRequest
	{
		/// <summary>
		/// Get-only, so the provider and the flag are fixed once the constructor has run.
		/// </summary>
		public Guid ProviderId { get; }

		public bool PublishToOpenKeys { get; }

		protected CertificateEnrollmentRequest(Guid providerId, [NotNull] string subjectDistinguishedName, [NotNull] EmailAddress mailAddress, bool publishToOpenKeys)
			: base(subjectDistinguishedName, mailAddress)
		{
			// The base accepts a null address, but enrollment does not. The base runs first, so
			// when both arguments are null the subject is the one reported.
			if (mailAddress == null)
			{
				throw new ArgumentNullException(nameof(mailAddress));
			}

			ProviderId = providerId;
			PublishToOpenKeys = publishToOpenKeys;
		}
	}
}
