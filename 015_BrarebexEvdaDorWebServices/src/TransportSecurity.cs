using System;

using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Base class for all transport security methods.
    /// </summary>
    [Serializable]
    public abstract class TransportSecurity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransportSecurity"/> class.
        /// </summary>
        protected TransportSecurity()
        {
            // Placeholder with load result NotFound, so TlsCertificate is never null after
            // construction, even for connectors without a certificate.
            TlsCertificate = new SerializedKeyEntry {LoadResult = CertificateLoadResult.NotFound};
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether a connector uses transport layer security.
        /// </summary>
        public ConnectionSecurity ConnectionSecurity { get; set; }

        /// <summary>
        /// Gets or sets the tls certificate that is presented to the initiating party.<br />
        /// Must not be <value>null</value> but may have the 
        /// <see cref="SerializedKeyEntry.LoadResult"/> <see cref="CertificateLoadResult.NotFound"/>.
        /// </summary>
        public SerializedKeyEntry TlsCertificate { get; set; }

        /// <summary>
        /// Gets or sets the expected signature of the partner's tls certificate.
        /// </summary>
        public string TlsCertificatePin { get; set; }

        #endregion
    }
}
