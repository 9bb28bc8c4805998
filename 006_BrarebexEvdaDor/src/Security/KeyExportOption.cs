namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Decides whether private keys are exported.
    /// </summary>
    public enum KeyExportOption
    {
        /// <summary>
        /// Only the public keys are exported.
        /// </summary>
        Public,

        /// <summary>
        /// The public and the private keys are exported. Keys without private key fail the export.
        /// </summary>
        Private,

        /// <summary>
        /// The public keys are exported, and the private keys of those keys that have one.
        /// </summary>
        PublicKeyAndPrivateKeyIfAvailable
    }
}
