/*
 * Carries the inbound SMTP dispatcher settings and the send connectors as one serializable
 * replication artefact. Its attribute targets it at the AntiSpam and MailDelivery roles.
 */
using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.Replication
{
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.AntiSpam | ReplicationTargetRoles.MailDelivery)]
    public class MailDeliveryConfigurationReplicationArtifact : ReplicationArtifact
    {
        public SmtpDispatcherConfiguration InboundDelivery { get; private set; }
        public IEnumerable<SendConnector> SendConnectors { get; private set; }

        public MailDeliveryConfigurationReplicationArtifact([NotNull] IEnumerable<SendConnector> sendConnectors, SmtpDispatcherConfiguration inboundDelivery)
        {
            InboundDelivery = inboundDelivery;
            // A null sendConnectors reaches the null check through the ?. operator and throws
            // ArgumentNullException. InboundDelivery has already been assigned by then and is
            // never checked for null. The connector sequence is materialized here, before it is
            // stored.
            var materializedSendConnectors = sendConnectors?.MaterializeIfRequired();

            if (materializedSendConnectors == null)
            {
                throw new ArgumentNullException(nameof(sendConnectors));
            }

            SendConnectors = materializedSendConnectors;
        }
    }
}
