using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// An exported file with one or more certificates.
    /// </summary>
    [Serializable]
    public class ExportedCertificateEntry
    {
        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        public byte[] Certificate { get; set; }

        public CertificateContainerType CertificateContainerType { get; set; }

        /// <summary>
        /// Gets or sets the mail addresses of the certificate, or <see langword="null" /> if the file contains
        /// several certificates.
        /// </summary>
        public EmailAddress[] Addresses { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate, or <see langword="null" /> if the file contains several
        /// certificates.
        /// </summary>
        public string Thumbprint { get; set; }
    }
}
