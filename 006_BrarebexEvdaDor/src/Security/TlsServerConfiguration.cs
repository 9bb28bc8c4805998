namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The state of the TLS settings (protocols, ciphers and cipher suites) of a server.
    /// </summary>
    public enum TlsServerConfiguration
    {
        /// <summary>
        /// The settings of the operating system are used.
        /// </summary>
        Default,

        /// <summary>
        /// The recommended settings are applied.
        /// </summary>
        BestPractices,

        /// <summary>
        /// Some of the recommended settings are applied. This state can only be read.
        /// </summary>
        Partial
    }
}
