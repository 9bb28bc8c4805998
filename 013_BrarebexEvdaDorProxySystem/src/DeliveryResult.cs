/*
 * Holds the outcome of delivering one envelope: an overall status, an optional error and
 * per-recipient statuses. Both constructors create the status collection and never replace it, so
 * callers can add to it without a null check. Status and DeliveryError can be set only inside the
 * assembly.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.EvdaDor.ProxySystem
{
    public sealed class DeliveryResult
    {

        [NotNull]
        public RecipientStatusCollection PerRecipientStatus { get; }

        public Exception DeliveryError { get; internal set; }

        [NotNull]
        public Envelope Envelope { get; private set; }

        public DeliveryStatus Status { get; internal set; }

        public DeliveryResult([NotNull] Envelope envelope)
        {
            if (envelope == null)
                throw new ArgumentNullException(nameof(envelope));

            Envelope = envelope;
            PerRecipientStatus = new RecipientStatusCollection();
        }

        /// <summary>
        /// Chains to the first constructor, so the envelope check runs and the collection exists
        /// before the recipient statuses are copied in.
        /// </summary>
        public DeliveryResult([NotNull] Envelope envelope, DeliveryStatus status, [NotNull] IEnumerable<RecipientStatus> perRecipientStatus)
            : this(envelope)
        {
            if (perRecipientStatus == null)
                throw new ArgumentNullException(nameof(perRecipientStatus));

            PerRecipientStatus.AddRange(perRecipientStatus);
            Status = status;
        }
    }
}
