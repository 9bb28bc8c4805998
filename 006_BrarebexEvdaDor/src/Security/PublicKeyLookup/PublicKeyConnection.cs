using System;

namespace Brarebex.EvdaDor.Security.PublicKeyLookup
{
    /// <summary>
    /// A public LDAP directory in which the certificates of partners are looked up.
    /// </summary>
    [Serializable]
    public class PublicKeyConnection
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Server { get; set; }

        public int Port { get; set; } = 389;

        /// <summary>
        /// Gets or sets the distinguished name of the entry the search starts at.
        /// </summary>
        public string SearchBase { get; set; }

        public bool UseSsl { get; set; }

        /// <summary>
        /// Gets or sets the user name, or <see langword="null" /> for anonymous access.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
