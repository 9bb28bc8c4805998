using JetBrains.Annotations;
using Brarebex.EvdaDor.Replication;
using Newtonsoft.Json;
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// The artifact used to replicate the instance of <see cref="OpenKeysConfiguration"/> delivered by the active storage.
    /// </summary>
    /// <seealso cref="Brarebex.EvdaDor.Replication.ReplicationArtifact" />
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.Gateway)]
    public class OpenKeysConfigurationReplicationArtifact : ReplicationArtifact
    {
        /// <summary>
        /// Gets a value indicating whether the OpenKeys DNS record lookup service should be used or 
        /// the organizations own Active Directory should be queried for lookup.
        /// </summary>
        public bool UseOpenKeysLookup { get; }

        /// <summary>
        /// Gets the lookup URL that should be used for retrieving validating that all domains accepted by the server are accepted due to DANE in OpenKeys.
        /// </summary>
        public string LookupUrlFormat { get; }

        /// <summary>
        /// Gets the API endpoint for publishing new CSRs for valid domains of the corrensponding organization.
        /// </summary>
        public string PublishUrl { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenKeysConfigurationReplicationArtifact"/> class.
        /// </summary>
        /// <param name="useOpenKeysLookup">Indicates whether the OpenKeys should be used or not.</param>
        /// <param name="lookupUrlFormat">The lookup URL format.</param>
        /// <param name="publishUrl">The publish URL.</param>
        public OpenKeysConfigurationReplicationArtifact(bool useOpenKeysLookup, [NotNull] string lookupUrlFormat, [NotNull] string publishUrl)
        {
            // The same null rules as OpenKeysConfiguration apply, so the replicated artifact
            // always carries both endpoints.
            UseOpenKeysLookup = useOpenKeysLookup;
            LookupUrlFormat = lookupUrlFormat ?? throw new ArgumentNullException(nameof(lookupUrlFormat));
            // The values are read-only after construction, so a changed configuration needs a new
            // artifact.
            PublishUrl = publishUrl ?? throw new ArgumentNullException(nameof(publishUrl));
        }
    }
}
