/*
 * Enrollment data that adds a display name and an organizational unit to the inherited address.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public sealed class GlobalSignCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string DisplayName { get; set; }

		public string OrganizationalUnit { get; set; }
	}
}
