using System;

using Brarebex.EvdaDor.Configuration;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Replication
{
    /// <summary>
    /// Provides mails for the message track
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.ClientAccessServer, ReplicationPriority = ReplicationPriority.Low)]
    public class MessageTrack2ReplicationArtefact : ReplicationArtifact
    {
        /// <summary>
        /// The ID of the mail
        /// </summary>
        public Guid MailId { get; }

        /// <summary>
        /// The initial message track info
        /// </summary>
        public InitialMessageTrackInfo InitialMesssageTrack { get; }

        /// <summary>
        /// The delivery attempt
        /// </summary>
        public DeliveryAttempt DeliveryAttempt { get; }

        /// <summary>
        /// Creates a <see cref="MessageTrack2ReplicationArtefact"/> based on a MailId
        /// </summary>
        /// <param name="mailId">The ID of the mail</param>
        /// <param name="initialMesssageTrack">The initial message track info</param>
        /// <param name="deliveryAttempt">The delivery attempt</param>
        public MessageTrack2ReplicationArtefact(Guid mailId, InitialMessageTrackInfo initialMesssageTrack = null, DeliveryAttempt deliveryAttempt = null)
        {
            // Both details default to null, so an artefact may carry only the mail ID. Readers
            // must handle a missing track info or delivery attempt.
            this.InitialMesssageTrack = initialMesssageTrack;
            this.DeliveryAttempt = deliveryAttempt;

            // These properties are get-only, so they can be set only here. Json.NET rebuilds the
            // object through this constructor by matching parameter names to property names, so
            // renaming either side alone stops the values from deserializing.
            this.MailId = mailId;
        }
    }
}
