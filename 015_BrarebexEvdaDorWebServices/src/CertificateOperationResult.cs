namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Provides information about certificates created via
    /// <see cref="ICertificateEndpoint" />.
    /// </summary>
    public sealed class CertificateOperationResult
    {
        /// <summary>
        /// Gets or sets the error message when an error occurr.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the subject distinguished name of the certificate.
        /// </summary>
        public string SubjectDistinguishedName { get; set; }

        /// <summary>
        /// Gets or sets the status of the certificate operation.
        /// </summary>
        public CertificateOperationStatus Status { get; set; }
    }
}
