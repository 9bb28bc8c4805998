/*
 * Carries an encryption password to the frontend, intranet and gateway roles as a serializable
 * replication artifact that receivers can apply as their own.
 */
using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorFrontend | ReplicationTargetRoles.EvdaDorIntranetRole | ReplicationTargetRoles.EvdaDorGateway)]
    public sealed class SetCertificateEncryptionPasswordReplicationArtifact : ReplicationArtifact
    {
        public SetCertificateEncryptionPasswordReplicationArtifact(string password)
        {
            // Empty passwords are rejected too, so an artifact always carries a usable password.
            if (password.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(password));
            }

            Password = password;
        }

        public string Password { get; private set; }
    }
}
