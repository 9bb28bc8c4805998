/*
 * Immutable view models for the malicious-URL-visit notification template.
 * MaliciousUrlVisitedModel holds the visit itself plus earlier visits grouped per recipient as
 * PreviousUrlVisits, each of which holds PreviousUrlVisit entries. The notification service builds
 * these from a replication artifact's dictionary before rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.UrlSafeguard
{
    /// <summary>
    /// Model for the administrative notification sent when a malicious URL was visited.
    /// </summary>
    public class MaliciousUrlVisitedModel
    {
        public Uri OriginalUrl { get; }

        public EmailAddress Recipient { get; }

        public DateTimeOffset VisitedOn { get; }
        public IPAddress ClientAddress { get; }

        public IReadOnlyCollection<PreviousUrlVisits> PreviousVisitors { get; }

        /// <summary>
        /// True only when there is exactly one recipient group, not one visit; a single group with
        /// several visits still counts as one.
        /// </summary>
        public bool HasSinglePreviousVisitor => PreviousVisitors.Count == 1;

        public MaliciousUrlVisitedModel(
            [NotNull] Uri originalUrl,
            [NotNull] EmailAddress recipient,
            DateTimeOffset visitedOn,
            [NotNull] IPAddress clientAddress,
            [CanBeNull] IReadOnlyCollection<PreviousUrlVisits> previousVisitors)
        {
            OriginalUrl = originalUrl ?? throw new ArgumentNullException(nameof(originalUrl));
            Recipient = recipient ?? throw new ArgumentNullException(nameof(recipient));
            VisitedOn = visitedOn;
            ClientAddress = clientAddress ?? throw new ArgumentNullException(nameof(clientAddress));
            // A null argument becomes an empty array, so PreviousVisitors.Count and
            // HasSinglePreviousVisitor never see null.
            PreviousVisitors = previousVisitors ?? Array.Empty<PreviousUrlVisits>();
        }
    }

    public class PreviousUrlVisits
    {
        public string Recipient { get; }

        public IReadOnlyCollection<PreviousUrlVisit> PreviousVisits { get; }

        public bool HasSinglePreviousVisit => PreviousVisits.Count == 1;

        /// <summary>
        /// Picks the latest visit by VisitedOn whatever the list order is. For example, visits at
        /// 09:00 and 14:00 give the 14:00 one, and an empty list gives null.
        /// </summary>
        public PreviousUrlVisit LastVisit => PreviousVisits.OrderByDescending(x => x.VisitedOn).FirstOrDefault();

        public PreviousUrlVisits(string recipient, IReadOnlyCollection<PreviousUrlVisit> previousVisits)
        {
            Recipient = recipient;
            PreviousVisits = previousVisits;
        }
    }

    public class PreviousUrlVisit
    {
        public DateTimeOffset VisitedOn { get; }

        public string ClientAddress { get; }

        public bool IsMalicious { get; }

        public PreviousUrlVisit(DateTimeOffset visitedOn, string clientAddress, bool isMalicious)
        {
            VisitedOn = visitedOn;
            ClientAddress = clientAddress;
            IsMalicious = isMalicious;
        }
    }
}
