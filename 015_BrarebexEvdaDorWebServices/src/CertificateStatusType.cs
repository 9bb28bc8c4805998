/*
 * Same three names and numbers as CertificateEnrollmentStatus: none, certificate request and
 * revocation request.
 */
namespace Brarebex.EvdaDor.WebServices
{
    public enum CertificateStatusType
    {
        None = 0,
        CertificateRequest = 1,
        RevocationRequest = 2
    }
}
