using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Sends mails to a de-mail office via the EGVP interface.
    /// </summary>
    [Serializable]
    public class TelekomDeMailSendConnector : DeMailSendConnector, IScopedConnector
    {
        /// <summary>
        /// Gets or sets the role that is associated with this connector.
        /// </summary>
        public string AssociatedGatewayRole { get; set; }

        /// <summary>
        /// Gets or sets the expected profile name of the remote server.
        /// May be <value>null</value> if no profile shall be expected.
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// Gets or sets a list of roles that are associated with this connector.
        /// </summary>
        [NotNull]
        IList<string> IScopedConnector.AssociatedGatewayRoles { get => new List<string> { AssociatedGatewayRole }; set => AssociatedGatewayRole = value.IsNullOrEmpty() ? null : value.First(); }
    }
}
