using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Selects X.509 certificates by their subject or mail address, one page at a time.
    /// </summary>
    [Serializable]
    public class CertificateSearchFilter
    {
        /// <summary>
        /// Gets or sets the text that the subject or a mail address of the certificate must contain, or
        /// <see langword="null" /> for every certificate.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only certificates with a private key are returned.
        /// </summary>
        public bool OnlyWithPrivateKey { get; set; }

        public int RowOffset { get; set; }

        public int RowCount { get; set; }
    }
}
