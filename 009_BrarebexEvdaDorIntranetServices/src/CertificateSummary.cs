using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The properties of an X.509 certificate that are shown in lists.
    /// </summary>
    [Serializable]
    public class CertificateSummary
    {
        public string Thumbprint { get; set; }

        public string SubjectDistinguishedName { get; set; }

        public string IssuerDistinguishedName { get; set; }

        /// <summary>
        /// Gets or sets the common name of the issuer.
        /// </summary>
        public string IssuerDisplayName { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime ValidTo { get; set; }

        public CryptographicKeyCapability EncryptionCapability { get; set; }

        public CryptographicKeyCapability SigningCapability { get; set; }

        /// <summary>
        /// Gets or sets the mail addresses the certificate was issued for.
        /// </summary>
        public IList<string> MailAddresses { get; set; }
    }
}
