using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Base class for all receive connectors.
    /// </summary>
    [Serializable]
    [KnownType(typeof(SmtpReceiveConnector))]
    [KnownType(typeof(Pop3ReceiveConnector))]
    [KnownType(typeof(MentanaClaimsoftDeMailReceiveConnector))]
    [KnownType(typeof(TelekomDeMailReceiveConnector))]
    [KnownType(typeof(As2ReceiveConnector))]
    public abstract class ReceiveConnector : TransportSecurity
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of a connector. The name is displayed in the management console.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique id of the receive connector. This cannot be changed for existing connectors.
        /// </summary>
        public string Id { get; set; }

        #endregion
    }
}
