namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Defines the authentication mode used for a LDAP connection to an Active Directory domain.
    /// </summary>
    public enum LdapAuthenticationMode
    {
        /// <summary>
        /// Not set
        /// </summary>
        None,

        /// <summary>
        /// The connection is established with anonymous authentication.
        /// </summary>
        Anonymous,

        /// <summary>
        /// Credentials are provided for authentication.
        /// </summary>
        Basic
    }
}
