/*
 * Distinguishes no operation, a certificate request and a revocation request, numbered 0 to 2.
 */
namespace Brarebex.EvdaDor.WebServices
{
    public enum CertificateEnrollmentStatus
    {
        None = 0,
        CertificateRequest = 1,
        RevocationRequest = 2
    }
}
