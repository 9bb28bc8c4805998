/*
 * Abstract middle layer that holds the display name, city and organization fields shared by its
 * concrete enrollment subtypes.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public abstract class WindowsCAEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string DisplayName { get; set; }

		public string City { get; set; }

		public string Organization { get; set; }

		public string OrganizationalUnit { get; set; }
	}
}
