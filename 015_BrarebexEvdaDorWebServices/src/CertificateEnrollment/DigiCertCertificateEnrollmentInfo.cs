/*
 * Enrollment data that adds display, given and family names to the inherited mail address.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public sealed class DigiCertCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string DisplayName { get; set; }

		public string GivenName { get; set; }

		public string Surname { get; set; }
	}
}
