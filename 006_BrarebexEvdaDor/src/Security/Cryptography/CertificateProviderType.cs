namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// The certificate authorities certificates can be enrolled at.
    /// </summary>
    public enum CertificateProviderType
    {
        SwissSign,

        GlobalSign,

        DTrust,

        Dfn,

        DigiCert
    }
}
