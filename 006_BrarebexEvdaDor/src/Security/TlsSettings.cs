using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The TLS settings to apply on gateway roles.
    /// </summary>
    [Serializable]
    public class TlsSettings
    {
        public TlsServerConfiguration Configuration { get; set; }

        /// <summary>
        /// Gets or sets the identifiers of the gateway roles to configure, or <see langword="null" /> for every role.
        /// </summary>
        public IList<string> GatewayRoles { get; set; }
    }
}
