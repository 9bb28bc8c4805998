namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The kind of a cryptographic key: in the certificate stores and as passed through the web services.
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// An X.509 certificate, identified by its thumbprint.
        /// </summary>
        X509,
        X509Certificate = X509,
        Certificate = X509,

        /// <summary>
        /// A PGP key, identified by its fingerprint.
        /// </summary>
        PGP,
        Pgp = PGP,
        PgpKey = PGP,
        OpenPgpPublicKey = PGP
    }
}
