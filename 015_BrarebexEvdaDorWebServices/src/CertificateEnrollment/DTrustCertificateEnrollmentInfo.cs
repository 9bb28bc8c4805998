/*
 * Enrollment data for one provider: personal name parts plus location and organization fields,
 * added to the mail address inherited from CertificateEnrollmentInfo.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public sealed class DTrustCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string GivenName { get; set; }

		public string Surname { get; set; }

		public string City { get; set; }

		public string Organization { get; set; }

		public string OrganizationalUnit { get; set; }

		// ReSharper disable once StringLiteralTypo
		public string StateOrProvince { get; set; }
	}
}
