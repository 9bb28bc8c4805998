using System;

namespace Brarebex.EvdaDor.IntranetServices.WindowsCA
{
    /// <summary>
    /// Success is the last member, not zero. The default None is not success, so callers must test
    /// for Success explicitly.
    /// </summary>
    [Serializable]
    public enum PublicKeyServicesStatus
    {
        None = 0,

        /// <summary>
        /// The request failed because of an unknown error.
        /// </summary>
        UnknownError,
        /// <summary>
        /// Certificate operations need CNG which is not supported by the operating system
        /// </summary>
        OperatingSystemDoesNotSupportAdvancedCryptographicFeatures,
        /// <summary>
        /// These three failures show which lookup step failed.
        /// </summary>
        DomainNotAvailable,
        CertificateTemplateQueryFailed,
        EnrollmentServiceQueryFailed,
        Success
    }
}
