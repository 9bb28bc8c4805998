using System.Collections.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.UserManagement
{
    /// <summary>
    /// This replication artifact defines the custom field configuration used internally for cluster communication.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.Server)]
    public class CustomFieldConfigurationReplicationArtefact : ReplicationArtifact
    {
        /// <summary>
        /// Gets or sets the custom field configuration.
        /// </summary>
        /// <value>The custom field configuration.</value>
        public IDictionary<int, string> Fields { get; set; }

        /// <summary>
        /// Creates an instance of the <see cref="CustomFieldConfigurationReplicationArtefact"/> class.
        /// </summary>
        /// <param name="fields">The dictionary containing the custom fields.</param>
        public CustomFieldConfigurationReplicationArtefact(IDictionary<int, string> fields)
        {
            // The dictionary is kept as passed, so a change made later by the caller also changes
            // this artefact before it is replicated.
            Fields = fields;
        }
    }
}
