/*
 * Handles notification settings and sending: notifications are registered by id with a default
 * status, checked by id, addressed per recipient or owned domain, and sent to a recipient or to
 * administrators as tasks.
 */
using System.Threading.Tasks;

using Brarebex.Net;
using Brarebex.EvdaDor.Net.Smtp;
using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.AntiSpam
{
    public interface IUserNotificationConfiguration
    {
        void RegisterNotification([NotNull] string id, bool defaultStatus);

        bool IsNotificationEnabled([NotNull] string id, bool defaultValue);

        [NotNull]
        EmailAddressWithDisplayName GetNotificationAddressFor([NotNull] EmailAddress recipient, string affectedOwnedDomain = null);

        /// <summary>
        /// All three trailing parameters are optional; the reply function maps an email address to
        /// another address.
        /// </summary>
        [NotNull]
        Task SendNotificationAsync([NotNull] MailBuilder mailBuilder, [NotNull] EmailAddress recipient, string affectedOwnedDomain = null, Guid? relatedMailId = null, Func<EmailAddress, EmailAddress> replyAddressModificator = null);

        [NotNull]
        Task SendAdministrativeNotificationAsync([NotNull] MailBuilder mailBuilder, string affectedOwnedDomain = null, Guid? relatedMailId = null);

        bool IsNotificationAddress(EmailAddress address);

        bool IsAdministrativeAddressConfigurationOk();
    }
}
