using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace Brarebex.EvdaDor.ProxySystem
{
    /// <summary>
    ///     Represents an error where the recipient was not accepted.
    /// </summary>
    [PublicAPI, Serializable]
    public class RecipientsNotAcceptedException : SmtpConversationException
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RecipientsNotAcceptedException" /> class.
        /// </summary>
        /// <param name="perRecipientStatus">The recipient status all diagnostic codes are taken from</param>
        /// <param name="endPoint">The endpoint end the connection attempt failed.</param>
        /// <param name="connectionSecurity">The connection security that failed.</param>
        public RecipientsNotAcceptedException(RecipientStatusCollection perRecipientStatus, IPEndPoint endPoint, ConnectionSecurityDescription connectionSecurity, string message) 
            : base(null, GetSmtpReplies(perRecipientStatus), endPoint, SmtpConversationErrorStage.RcptTo, connectionSecurity, message, perRecipientStatus)
        {
        }

        private static IEnumerable<SmtpReply> GetSmtpReplies(IEnumerable<RecipientStatus> perRecipientStatus)
        {
            // The check is here because this runs in the base-constructor argument list, before
            // any constructor body; otherwise Select would throw with the parameter name "source".
            if(perRecipientStatus == null)
                throw new ArgumentNullException(nameof(perRecipientStatus));

            // One reply per recipient status, in collection order; an empty collection yields no
            // replies. Select is deferred, so LastReply is read only when the sequence is
            // enumerated.
            return perRecipientStatus.Select(status => status.LastReply);
        }

        private RecipientsNotAcceptedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
