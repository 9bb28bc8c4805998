using System;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public sealed class SwissSignCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string DisplayName { get; set; }

		public string Country { get; set; }

		public string Organization { get; set; }
	}
}
