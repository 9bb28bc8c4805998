using System;
using System.Collections.Generic;
using System.Net;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.UrlSafeguard
{
    /// <summary>
    /// A representation of a visit of any user where the clicked url is marked as malicious.
    /// It's used to generate (administrative) notifications.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.Server)]
    [ReplicateOnlyToBridgeheadGatewayRole]
    [Serializable]
    public class SendMaliciousUrlVisitedNotificationReplicationArtifact : ReplicationArtifact
    {
        /// <summary>
        /// The url clicked by the user.
        /// </summary>
        public Uri OriginalUrl { get; }

        /// <summary>
        /// The recipient of the mail containing the malicious link.
        /// </summary>
        public EmailAddress Recipient { get; }

        /// <summary>
        /// When was the link visited (clicked).
        /// </summary>
        public DateTimeOffset VisitedOn { get; }

        /// <summary>
        /// What client did visit (click) the malicious Url.
        /// </summary>
        public IPAddress ClientAddress { get; }

        /// <summary>
        /// Any previous visitors of malicious Urls of the same Recipient or domain sorted by VisitedOn.
        /// <para>IReadOnlyDictionary( Recipient, IReadOnlyCollection( (VisitedOn, IPAddress (as string), IsMalicious)</para>
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyCollection<(DateTimeOffset VisitedOn, string ClientAddress, bool IsMalicious)>> PreviousVisitors { get; }

        // Needed by NotificationService
        public SendMaliciousUrlVisitedNotificationReplicationArtifact(
            [NotNull] Uri originalUrl,
            [NotNull] EmailAddress recipient,
            DateTimeOffset visitedOn,
            [NotNull] IPAddress clientAddress,
            [CanBeNull] IReadOnlyDictionary<string, IReadOnlyCollection<(DateTimeOffset VisitedOn, string ClientAddress, bool IsMalicious)>> previousVisitors)
        {
            // The three reference values are required, and the artifact fails at construction so
            // that an incomplete one is never replicated.
            OriginalUrl = originalUrl ?? throw new ArgumentNullException(nameof(originalUrl));
            Recipient = recipient ?? throw new ArgumentNullException(nameof(recipient));
            VisitedOn = visitedOn;
            ClientAddress = clientAddress ?? throw new ArgumentNullException(nameof(clientAddress));
            // A null argument becomes an empty dictionary, so the notification service can test
            // and enumerate PreviousVisitors without a null check.
            PreviousVisitors = previousVisitors ?? new Dictionary<string, IReadOnlyCollection<(DateTimeOffset VisitedOn, string ClientAddress, bool IsMalicious)>>();
        }
    }
}
