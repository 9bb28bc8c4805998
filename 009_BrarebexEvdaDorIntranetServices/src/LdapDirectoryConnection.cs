using System;

namespace Brarebex.EvdaDor.IntranetServices
{

    /// <summary>
    /// Represents a connection that is able to talk to LDAP directories.
    /// </summary>
    [Serializable]
    public abstract class LdapDirectoryConnection
    {
        /// <summary>
        /// Protected so that only derived connection types can be created. Server, UserName and
        /// Password start as null.
        /// </summary>
        protected LdapDirectoryConnection()
        {
        }

        /// <summary>
        /// Gets or Sets the server to connect to.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the used user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the used password.
        /// </summary>
        public string Password { get; set; }
    }
}
