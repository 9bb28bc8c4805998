/*
 * Extends the connection exception with the SMTP command that failed, the replies the server gave,
 * the stage of the conversation and optional per-recipient statuses. The public constructor wraps
 * a single reply and the protected one copies a sequence of replies. Both store a clone of the
 * recipient statuses, so later additions to or removals from the caller's collection do not show
 * here. Serialization adds four entries to the base ones; the recipient statuses are written as a
 * plain list and rebuilt into a collection on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.ProxySystem
{
    [Serializable]
    public class SmtpConversationException : SmtpConnectionException
    {
        [CanBeNull]
        public string SmtpCommand { get; }

        public SmtpConversationErrorStage ErrorStage { get; }

        public IReadOnlyCollection<SmtpReply> Replies { get; }

        [CanBeNull]
        public RecipientStatusCollection PerRecipientStatus { get; }

        /// <summary>
        /// True when at least one reply has a status code of 500 or higher. For example, replies
        /// 250 and 550 give true, while 250 and 451, or no replies at all, give false.
        /// </summary>
        public bool IsPermanentError => Replies.Any(reply => reply.StatusCode >= 500);

        public override void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Replies", Replies);
            info.AddValue("ErrorStage", ErrorStage);
            info.AddValue("SmtpCommand", SmtpCommand);
            // The statuses are stored as a List so that the serialized form does not depend on the
            // collection type; the serialization constructor reads them back as
            // List<RecipientStatus>.
            info.AddValue("PerRecipientStatus", PerRecipientStatus != null ? new List<RecipientStatus>(PerRecipientStatus) : null);
        }

        public SmtpConversationException([NotNull] string smtpCommand, [NotNull] SmtpReply reply, [NotNull] IPEndPoint endPoint,
            SmtpConversationErrorStage errorStage, ConnectionSecurityDescription connectionSecurity,
            [NotNull] string message, RecipientStatusCollection perRecipientStatus = null, Exception innerException = null)
            : base(endPoint, connectionSecurity, message, innerException)
        {
            SmtpCommand = smtpCommand;
            List<SmtpReply> replies = new List<SmtpReply>();
            Replies = replies;

            // A null reply leaves Replies empty rather than holding null.
            if (reply != null)
            {
                replies.Add(reply);
            }
            ErrorStage = errorStage;
            PerRecipientStatus = perRecipientStatus?.Clone();
        }

        protected SmtpConversationException([NotNull] string smtpCommand, [NotNull] IEnumerable<SmtpReply> replies, [NotNull] IPEndPoint endPoint,
            SmtpConversationErrorStage errorStage, ConnectionSecurityDescription connectionSecurity, [NotNull] string message,
            RecipientStatusCollection perRecipientStatus = null)
            : base(endPoint, connectionSecurity, message)
        {
            if (replies == null) throw new ArgumentNullException(nameof(replies));

            Replies = new List<SmtpReply>(replies);
            SmtpCommand = smtpCommand;
            ErrorStage = errorStage;
            PerRecipientStatus = perRecipientStatus?.Clone();
        }

        protected SmtpConversationException([NotNull] SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ErrorStage = (SmtpConversationErrorStage)info.GetValue("ErrorStage", typeof(SmtpConversationErrorStage));
            Replies = (List<SmtpReply>)info.GetValue("Replies", typeof(List<SmtpReply>));
            SmtpCommand = info.GetValueOrDefault("SmtpCommand", string.Empty);
            // After deserialization, PerRecipientStatus is an empty collection rather than null,
            // even when none was serialized.
            PerRecipientStatus = new RecipientStatusCollection();

            List<RecipientStatus> perRecipientStatus = (List<RecipientStatus>)info.GetValue("PerRecipientStatus", typeof(List<RecipientStatus>));
            if (perRecipientStatus != null)
            {
                PerRecipientStatus.AddRange(perRecipientStatus);
            }
        }
    }
}
