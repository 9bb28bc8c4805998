/*
 * Carries one visit to a protected link as a replication artefact: the link's original target and
 * the mail recipient it was issued for. It also records whether the link was judged malicious,
 * when and from which client address it was opened, and whether it was an embedded link. All
 * values are set once in the constructor.
 */
using System;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.Replication;
using System.Net;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The attribute routes these artefacts to the management service role at the lowest
    /// replication priority.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.ManagementService, ReplicationPriority = ReplicationPriority.Lowest)]
    [UsedImplicitly]
    public class ProtectedUrlVisitedReplicationArtifact : ReplicationArtifact
    {
        public Uri OriginalUrl { get; }

        public EmailAddress Recipient { get; }

        public bool IsMalicious { get; }

        public DateTimeOffset VisitedOn { get; }

        public IPAddress ClientAddress { get; }

        public bool IsEmbeddedLink { get; }

        public ProtectedUrlVisitedReplicationArtifact([NotNull] Uri originalUrl, [NotNull] EmailAddress recipient, bool isMalicious, DateTimeOffset visitedOn, IPAddress clientAddress, bool isEmbeddedLink)
        {
            // Only the URL and the recipient are required. The client address is stored as given
            // and may be null.
            OriginalUrl = originalUrl ?? throw new ArgumentNullException(nameof(originalUrl));
            Recipient = recipient ?? throw new ArgumentNullException(nameof(recipient));
            IsMalicious = isMalicious;
            VisitedOn = visitedOn;
            ClientAddress = clientAddress;
            IsEmbeddedLink = isEmbeddedLink;
        }
    }
}
