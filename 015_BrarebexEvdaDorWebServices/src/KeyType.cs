namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The kind of a cryptographic key passed through the web services.
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// An X.509 certificate, identified by its thumbprint.
        /// </summary>
        X509,

        /// <summary>
        /// A PGP key, identified by its fingerprint.
        /// </summary>
        PGP
    }
}
