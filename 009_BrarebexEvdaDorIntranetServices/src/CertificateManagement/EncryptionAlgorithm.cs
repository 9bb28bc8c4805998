namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// Defines the encryption algorithm a PFX file is encrypted with.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// No encryption is used
        /// </summary>
        None = 0,

        /// <summary>
        /// Uses the DES algorithm, 56 bits long
        /// </summary>
        Des = 3,

        /// <summary>
        /// Uses the Triple DES algorithm
        /// </summary>
        TripleDes = 6,

        /// <summary>
        /// Uses the RC2 algorithm with 40 bits
        /// </summary>
        RC2_40 = 1,

        /// <summary>
        /// Uses the RC2 algorithm with 64 bits
        /// </summary>
        RC2_64 = 2,

        /// <summary>
        /// Uses the RC2 algorithm with 128 bits
        /// </summary>
        RC2_128 = 4,

        /// <summary>
        /// Uses the AES algoritm with 128 bits
        /// </summary>
        Aes128 = 5,

        /// <summary>
        /// Uses the AES algoritm with 192 bits
        /// </summary>
        Aes192 = 7,

        /// <summary>
        /// Uses the AES algoritm with 256 bits
        /// </summary>
        Aes256 = 8
    }
}
