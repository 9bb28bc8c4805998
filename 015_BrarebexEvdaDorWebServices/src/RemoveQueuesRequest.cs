using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes a request for deleting a number of send queues.
    /// </summary>
    [Serializable]
    public sealed class RemoveQueuesRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveQueuesRequest" /> class.
        /// </summary>
        /// <param name="queueNames">A collection of queues that should be deleted.</param>
        /// <param name="sendNonDeliveryReport"><c>True</c> if the involved mails should be send as a non delivery report, <c>false</c> otherwise.</param>
        public RemoveQueuesRequest([NotNull] IEnumerable<string> queueNames, bool sendNonDeliveryReport)
        {
            // Checked before ToList, which would otherwise throw from inside LINQ instead of
            // naming the parameter.
            if(queueNames == null)
            {
                throw new ArgumentNullException("queueNames");
            }

            // Copies the sequence once, so a lazy or later-changed source cannot alter the request
            // after construction.
            QueueNames = queueNames.ToList();
            SendNonDeliveryReport = sendNonDeliveryReport;
        }

        /// <summary>
        /// Gets a list of queues that should be deleted.
        /// </summary>
        public IList<string> QueueNames { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the mails queled in this queue should be sent as a non delivery report.
        /// </summary>
        public bool SendNonDeliveryReport { get; private set; }
    }
}
