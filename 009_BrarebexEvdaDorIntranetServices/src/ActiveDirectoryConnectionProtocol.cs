namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Describes the protocol used to connect to the Active Directory.
    /// </summary>
    public enum ActiveDirectoryConnectionProtocol
    {
        /// <summary>
        /// No protocol.
        /// </summary>
        None = 0,

        /// <summary>
        /// Plain LDAP.
        /// </summary>
        Ldap = 1,

        /// <summary>
        /// The global catalog.
        /// </summary>
        GlobalCatalog = 2,
    }
}
