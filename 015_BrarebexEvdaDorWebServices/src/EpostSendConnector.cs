using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Sends mails to an epost cooperation gateway.
    /// </summary>
    [Serializable]
    public class EpostSendConnector : SendConnector, IScopedConnector
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="EpostSendConnector" /> class.
        /// </summary>
        public EpostSendConnector()
        {
            // Starts empty instead of null, so roles can be added without a null check.
            AssociatedGatewayRoles = new List<string>();
        }

        #endregion

        #region Public access

        /// <summary>
        /// Gets or sets a collection of domain/host mappings.
        /// </summary>
        public EpostDomainMapping[] DomainMappings { get; set; }

        /// <summary>
        /// Gets or sets a list of roles that are associated with this send connector.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }
        #endregion
    }
}
