/*
 * Keeps the intra-web role connections in the portal configuration in step with replicated
 * updates, subscribing to them when built.
 */
using System;
using System.Linq;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;

using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;

namespace Portal.Code
{
    internal class WebPortalIntraWebRoleService : IntraWebRoleService
    {
        public WebPortalIntraWebRoleService(IReplicationService replicationService, IConfigurationManager configurationManager, IDiagnosticsService diagnosticsService, Lazy<ISecureDataService> secureDataService)
            : base(configurationManager, diagnosticsService, secureDataService)
        {
            replicationService.SubscribeTo<IntraWebRoleConnectionsReplicationArtefact>(ProcessConnectionUpdates);
        }

        /// <summary>
        /// Applies only the batch's last artifact, replacing the whole role list under the base
        /// ConfigurationLock. It still returns the Ids of every artifact in the batch, not just the
        /// applied one. Each role keeps its address and expected server certificate thumbprint.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Guid> ProcessConnectionUpdates(ReplicationData<IntraWebRoleConnectionsReplicationArtefact> data)
        {
            var artifact = data.Artefacts.Last();

            lock (ConfigurationLock)
            {
                Configuration.Roles.Clear();
                Configuration.Roles.AddRange(artifact.Artifact.Roles.Select(role => new IntraWebRoleConfigurationRoleConfigurationElement() { Address = role.Address, ExpectedServerCertificateThumbprint = role.ExpectedServerCertificateThumbprint }));
                return data.Artefacts.Select(e => e.Id);
            }
        }
    }
}
