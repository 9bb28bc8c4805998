/*
 * Enrollment data carrying a display name with location and organization fields, on top of the
 * inherited mail address.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public sealed class DfnCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string DisplayName { get; set; }

		public string City { get; set; }

		public string Organization { get; set; }

		public string OrganizationalUnit { get; set; }

		// ReSharper disable once StringLiteralTypo
		public string StateOrProvince { get; set; }
	}
}
