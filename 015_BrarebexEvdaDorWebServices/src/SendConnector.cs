using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Base class for all send connectors.
    /// </summary>
    [Serializable]
    [KnownType(typeof(SmtpSendConnector))]
    [KnownType(typeof(DoiSendConnector))]
    [KnownType(typeof(TelekomDeMailSendConnector))]
    [KnownType(typeof(MentanaClaimsoftDeMailSendConnector))]
    [KnownType(typeof(EpostSendConnector))]
    [KnownType(typeof(AS2SendConnector))]
    [KnownType(typeof(Office365InboundSendConnector))]
    [ServiceKnownType("GetKnownTypes", typeof(KnownTypesManager))]
    public abstract class SendConnector
    {
        /// <summary>
        /// Gets or sets the id of a connector.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of a connector.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the value that is used for finding the preferred delivery method of a mail.
        /// If a domain can be delivered via multiple delivery methods, the method with the
        /// lowest cost is chosen.
        /// </summary>
        public int Cost { get; set; }
    }
}
