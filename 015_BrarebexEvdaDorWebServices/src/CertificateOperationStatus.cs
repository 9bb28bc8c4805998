/*
 * Result codes of a certificate operation, where None is 0, Success 1 and Unknown 2. The values 3
 * to 7 name distinct failure kinds.
 */
namespace Brarebex.EvdaDor.WebServices
{
    public enum CertificateOperationStatus
    {
        None = 0,

        Success = 1,

        Unknown = 2,

        SignatureFailure = 3,

        SendFailure = 4,

        GatewayRoleConnectionFailure = 5,

        TrustCenterError = 6,

        KeyGenerationError = 7
    }
}
