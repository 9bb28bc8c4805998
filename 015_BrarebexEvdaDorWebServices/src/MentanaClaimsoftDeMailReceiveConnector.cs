using System;
using System.Collections.Generic;

using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Receives mails from a de-mail office via the QTSP interface.
    /// </summary>
    [Serializable]
    public sealed class MentanaClaimsoftDeMailReceiveConnector : PullReceiveConnector, IScopedConnector
    {
        /// <summary>
        /// Gets or sets a list of roles that are associated with this receive connector.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }

        /// <summary>
        /// Add fallback mail address if the recipient has no local account but an existing de-mail account.
        /// </summary>
        public IDictionary<string, EmailAddress> FallbackMailAddresses { get; set; }
    }
}
