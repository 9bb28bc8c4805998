namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Configures the generation of a pair of RSA public / private PGP keys.
    /// </summary>
    public class RsaPgpKeyConfiguration : PgpKeyConfiguration
    {
        /// <summary>
        /// Gets or sets the key size in bits.
        /// </summary>
        public int KeySize { get; set; }
    }
}
