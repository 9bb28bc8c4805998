/*
 * Carries the receive connector list as a serializable replication artefact for the AntiSpam and
 * MailDelivery roles. The sequence passed in is materialized before it is stored.
 */
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Replication
{
    [System.Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.AntiSpam | ReplicationTargetRoles.MailDelivery)]
    public class ReceiveConnectorConfigurationReplicationArtifact : ReplicationArtifact
    {
        public IEnumerable<ReceiveConnector> ReceiveConnectors { get; private set; }

        public ReceiveConnectorConfigurationReplicationArtifact(IEnumerable<ReceiveConnector> receiveConnectors)
        {
            ReceiveConnectors = receiveConnectors.MaterializeIfRequired();
        }
    }
}
