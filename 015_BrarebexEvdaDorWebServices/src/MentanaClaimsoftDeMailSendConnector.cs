using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Sends mails to a de-mail office via the EGVP interface.
    /// </summary>
    [Serializable]
    public sealed class MentanaClaimsoftDeMailSendConnector : DeMailSendConnector, IScopedConnector
    {
        /// <summary>
        /// Gets or sets a list of roles that are associated with this send connector.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }
    }
}
