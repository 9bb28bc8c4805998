namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The file format of exported certificates.
    /// </summary>
    public enum CertificateContainerType
    {
        /// <summary>
        /// A single certificate without private key.
        /// </summary>
        Cer,

        /// <summary>
        /// A PKCS#7 container with one or more certificates without private keys.
        /// </summary>
        P7B,

        /// <summary>
        /// A password protected PKCS#12 container with certificates and their private keys.
        /// </summary>
        Pfx
    }
}
