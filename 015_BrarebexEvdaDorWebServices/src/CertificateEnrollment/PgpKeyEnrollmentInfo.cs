/*
 * Enrollment data for a key whose only addition is a display name.
 */
namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class PgpKeyEnrollmentInfo : CertificateEnrollmentInfo
	{
		public string DisplayName { get; set; }
	}
}
