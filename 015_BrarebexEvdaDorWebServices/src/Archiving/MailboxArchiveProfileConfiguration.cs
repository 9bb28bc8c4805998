/*
 * Simple profile for mailbox archives that adds only a MailAddress of type EmailAddress.
 */
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class MailboxArchiveProfileConfiguration : SimpleArchiveProfileConfiguration
    {
        public EmailAddress MailAddress { get; set; }
    }
}
