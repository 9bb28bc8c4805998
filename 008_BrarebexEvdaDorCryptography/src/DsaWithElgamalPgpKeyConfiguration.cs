namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Configures the generation of a pair of DSA and ElGamal public / private PGP keys.
    /// </summary>
    public class DsaWithElgamalPgpKeyConfiguration : PgpKeyConfiguration
    {
        /// <summary>
        /// Gets or sets the size of the signature key in bits.
        /// </summary>
        public int SignatureKeySize { get; set; }

        /// <summary>
        /// Gets or sets the size of the encryption key in bits.
        /// </summary>
        public int EncryptionKeySize { get; set; }
    }
}
