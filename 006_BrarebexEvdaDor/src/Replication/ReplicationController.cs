/*
 * Web service front end for replication between the Intranet role and this server. Each operation
 * runs its work through the base class Execute and hands it to IServerReplicationService. Clients
 * call ReplicateArtefactsToClient to fetch pending artefacts and then CommitReplicatedArtefacts
 * with the returned IDs. Until that commit, the server keeps those artefacts and returns them
 * again on the next fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.ServiceHost.Server;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Replication
{
    [UnityInstanceProvider]
    [UsedImplicitly]
    public sealed class ReplicationController : WebserviceController, IReplicationController
    {
        private static readonly Trace _Trace = new Trace("Brarebex.EvdaDor.WebServices.Replication");

        private readonly IServerReplicationService _ServerReplicationService;

        public ReplicationController(IServerReplicationService serverReplicationService, [NotNull] IDiagnosticsService diagnosticsService)
            : base(_Trace)
        {
            if (diagnosticsService == null)
                throw new ArgumentNullException(nameof(diagnosticsService));

            _ServerReplicationService = serverReplicationService;

            diagnosticsService.RegisterTraceCategory("Replication Webservice", _Trace);

            LogExceptionsAsError = true;
        }

        public List<Guid> ReplicateArtefactsToServer([NotNull] IList<TransportableArtefact> artifacts)
        {
            // The returned list is empty, not an error, when the service skips the batch. This
            // happens when the database is down, another batch is being processed, or distribution
            // runs past 45 seconds.
            return Execute(() => _ServerReplicationService.ProcessArtifacts(artifacts).ToList());
        }

        public IList<TransportableArtefact> ReplicateArtefactsToClient(int numberOfArtifactsToRetrieve)
        {
            // The count asked for is capped at 512, so a request for 1000 fetches at most 512. The
            // result is then limited to a size budget of 20 * 1024 * 1024 = 20,971,520, measured
            // by each artefact's Data length.
            return Execute(() => _ServerReplicationService.GetPendingArtifacts(Math.Min(512, numberOfArtifactsToRetrieve)).LimitToSize(20 * 1024 * 1024, e => e.Data.Length).ToList());
        }

        public void CommitReplicatedArtefacts([NotNull] IList<Guid> artefacts)
        {
            Execute(() =>
            {
                // The null check sits inside the delegate, so it runs under Execute just like the
                // service call.
                if (artefacts == null)
                    throw new ArgumentNullException(nameof(artefacts));

                _ServerReplicationService.ConfirmArtifactRetrieval(artefacts);
            }, nameof(CommitReplicatedArtefacts));
        }

        public void InitiateReplication(ReplicationReason reason)
        {
            Execute(() => _ServerReplicationService.NewReplicationPartnerHasBeenAdded(reason), nameof(InitiateReplication));
        }
    }
}
