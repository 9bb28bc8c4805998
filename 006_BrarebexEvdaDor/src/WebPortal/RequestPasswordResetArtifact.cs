using Brarebex.EvdaDor.Replication;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Sent by a web portal when a user asks for a password reset, so the management service
    /// mails the user a link to set a new password.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.ManagementService)]
    public class RequestPasswordResetArtifact : ReplicationArtifact
    {
        public EmailAddress MailAddress { get; }

        public RequestPasswordResetArtifact(EmailAddress mailAddress)
        {
            MailAddress = mailAddress;
        }
    }
}
