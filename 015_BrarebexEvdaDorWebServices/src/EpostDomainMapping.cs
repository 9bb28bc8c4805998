using System;

using Brarebex.Net;
using Brarebex.EvdaDor.Common;
using Brarebex.EvdaDor.MailRouting;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Maps internal domains to epost cooperation hosts.
    /// </summary>
    [Serializable]
    public class EpostDomainMapping
    {
        /// <summary>
        /// Gets or sets internal domain that should be routed through an epost server.
        /// </summary>
        public string InternalDomain { get; set; }

        /// <summary>
        /// Gets or sets the hostname of the epost cooperation gateway.
        /// </summary>
        public string Hostname { get; set; }

        /// <summary>
        /// Gets or sets the sever port.
        /// </summary>
        public int Port { get; set; }
    }
}
