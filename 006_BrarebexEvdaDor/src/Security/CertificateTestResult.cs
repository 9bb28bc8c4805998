using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The result of the test of one certificate of a certificate chain.
    /// </summary>
    [Serializable]
    public class CertificateTestResult
    {
        public string Subject { get; set; }

        public string Issuer { get; set; }

        public DateTime NotBefore { get; set; }

        public DateTime NotAfter { get; set; }

        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the result of the validation of the certificate in the chain.
        /// </summary>
        public X509ChainStatusFlags ValidationResult { get; set; }

        /// <summary>
        /// Gets or sets the result of a request to each revocation list and OCSP endpoint of the certificate.
        /// </summary>
        public Dictionary<Uri, string> RevocationCheckUrls { get; set; }
    }
}
