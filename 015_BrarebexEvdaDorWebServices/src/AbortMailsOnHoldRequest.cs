using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Contains the parameters for a request to abort a number of mails.
    /// </summary>
    [Serializable]
    public sealed class AbortMailsOnHoldRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AbortMailsOnHoldRequest"/> class.
        /// </summary>
        /// <param name="ids"> The list of Ids for the mails to be aborted. </param>
        /// <param name="notifyInternalSender"> If the internal sender should receive notification. </param>
        public AbortMailsOnHoldRequest(IList<string> ids, bool notifyInternalSender)
        {
            // The list is stored as passed, not copied, so later changes by the caller show
            // through Ids; a null list is accepted here.
            Ids = ids;
            // Only the flag is recorded; this object does not send any notification itself.
            NotifyInternalSender = notifyInternalSender;
        }

        /// <summary>
        /// Gets the Ids of the mails to be aborted.
        /// </summary>
        public IList<string> Ids { get; }

        /// <summary>
        /// Gets a value indicating whether to notify the internal sender.
        /// When set to true, the internal sender will receive a message
        /// explaining why their message was aborted.
        /// </summary>
        public bool NotifyInternalSender { get; }
    }
}
