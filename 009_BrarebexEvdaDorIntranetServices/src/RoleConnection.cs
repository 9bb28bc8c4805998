using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A connection from the intranet role to another role of the installation.
    /// </summary>
    [Serializable]
    public abstract class RoleConnection
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the host name or address the role is reached at.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate the role must authenticate with.
        /// </summary>
        public string ExpectedServerCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the time of the last successful synchronization, or <see langword="null" /> if the role was
        /// never synchronized.
        /// </summary>
        public DateTime? LastSynchronization { get; set; }
    }
}
