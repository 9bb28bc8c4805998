using Brarebex.EvdaDor.Replication;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// A user's new portal (PDF mail) password, sent to the web portal roles so each stores it.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class SymmetricEncryptionPasswordUpdateReplicationArtifact : ReplicationArtifact
    {
        public SymmetricEncryptionPasswordUpdateReplicationArtifact(EmailAddress address, string password, bool validated)
        {
            Address = address;
            Password = password;
            Validated = validated;
        }

        public EmailAddress Address { get; }

        public string Password { get; }

        /// <summary>
        /// Whether the password was checked against the password strength before it was sent.
        /// </summary>
        public bool Validated { get; }
    }
}
