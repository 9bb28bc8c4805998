using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a certificate revocation request to be sent to DigiCert.
    /// </summary>
    public class DigiCertCertificateRevocationRequest : CertificateRevocationRequest
    {
        /// <summary>
        /// Gets a value indicating the subject distinguished name of the certificate issuing CA.
        /// </summary>
        public string Issuer { get; }

        /// <summary>
        /// Gets a value indicating the serial number of the certificate.
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="DigiCertCertificateRevocationRequest"/> class.
        /// </summary>
        public DigiCertCertificateRevocationRequest(string subjectDistinguishedName, string issuer, string serialNumber)
            : base(subjectDistinguishedName)
        {
            // Issuer and serial number are kept as plain strings with no format check, so they
            // must already match the certificate to revoke exactly.
            Issuer = issuer;
            SerialNumber = serialNumber;
        }

        /// <inheritdoc />
        protected internal override string TypeName => "digiCert";
    }
}
