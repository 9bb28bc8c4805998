/*
 * Describes what the SMTP session should do with a processed mail: an action, an optional message
 * and a reject reason, all fixed at construction. Two shared instances cover plain success and
 * success without dispatch; the second is tagged HandleInternal.
 */
using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.ProxySystem
{
    public class MailProcessingResult
    {
        public static readonly MailProcessingResult Success = new MailProcessingResult(SmtpAction.Success, string.Empty, RejectReason.None);

        public static readonly MailProcessingResult SuccessDoNotDispatch =
            new MailProcessingResult(action: SmtpAction.SuccessDoNotDispatch, message: string.Empty, rejectReason: RejectReason.HandleInternal);

        public SmtpAction Action { get; }

        [CanBeNull]
        public string Message { get; }

        public RejectReason RejectReason { get; }

        public MailProcessingResult(SmtpAction action, [CanBeNull] string message, RejectReason rejectReason)
        {
            Action = action;
            Message = message;
            RejectReason = rejectReason;
        }

        /// <summary>
        /// Formats as action, reason, then message; for the Success instance this gives "Success,
        /// None: ".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}, {1}: {2}", Action, RejectReason, Message);
        }
    }
}
