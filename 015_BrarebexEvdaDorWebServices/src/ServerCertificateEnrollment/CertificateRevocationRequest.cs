/*
 * Abstract base of certificate revocation requests; it passes the subject name and an optional
 * mail address on to CertificateRequest unchanged.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.WebServices.CertificateEnrollment;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	/// <summary>
	/// KnownType lists the concrete subclasses a data contract serializer may meet where this base
	/// type is declared.
	/// </summary>
	[Serializable]
	[KnownType(typeof(SwissSignCertificateRevocationRequest))]
	[KnownType(typeof(GlobalSignCertificateRevocationRequest))]
	[KnownType(typeof(DTrustCertificateRevocationRequest))]
	[KnownType(typeof(DfnCertificateRevocationRequest))]
	[KnownType(typeof(DigiCertCertificateRevocationRequest))]
	public abstract class CertificateRevocationRequest : CertificateRequest
	{
		protected CertificateRevocationRequest([NotNull] string subjectDistinguishedName, [CanBeNull] EmailAddress mailAddress)
			: base(subjectDistinguishedName, mailAddress)
		{
		}
	}
}
