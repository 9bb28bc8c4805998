/*
 * Abstract base for per-provider certificate enrollment data, holding the mailbox address to
 * enroll. Each KnownType attribute names a concrete subclass so that a data contract serializer
 * can round-trip it through a reference typed as this base.
 */
using System;
using System.Runtime.Serialization;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	[KnownType(typeof(SwissSignCertificateEnrollmentInfo))]
	[KnownType(typeof(PgpKeyEnrollmentInfo))]
	[KnownType(typeof(GlobalSignCertificateEnrollmentInfo))]
	[KnownType(typeof(WindowsCACertificateEnrollmentInfo))]
	[KnownType(typeof(DTrustCertificateEnrollmentInfo))]
	[KnownType(typeof(DfnCertificateEnrollmentInfo))]
	[KnownType(typeof(DigiCertCertificateEnrollmentInfo))]
	public abstract class CertificateEnrollmentInfo
	{
		public EmailAddress MailAddress { get; set; }
	}
}
