/*
 * Keeps the Web Portal's file storage in step with replication partners. The constructor
 * subscribes handlers for four artefact types and to the partner-added event. Each handler returns
 * the artefact ids it reports as handled. Storage-location updates are applied to the
 * configuration. Location requests and newly added partners trigger a broadcast of the current
 * location. Large files are released from quarantine in the background, or removed synchronously
 * per artefact.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;

using Microsoft.Extensions.DependencyInjection;

using Brarebex;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.WebPortal;

using Unity;


namespace Portal.Code
{
    internal class WebPortalStorageService : StorageService
    {
        private readonly IReplicationService _ReplicationService;
        private readonly Lazy<IDatabaseService> _DatabaseService;

        public WebPortalStorageService(
            IConfigurationManager configurationManager, 
            IReplicationService replicationService,
            IUnityContainer unityContainer,
            IDiagnosticsService diagnosticsService,
            Lazy<IBasicWebPortalConfigurationService> webPortalConfigurationService,
            Lazy<IDatabaseService> databaseService
            )
            : base(HostingEnvironment.MapPath(string.Format(CultureInfo.InvariantCulture, "~/App_Data/Files/")), configurationManager, unityContainer, diagnosticsService, databaseService)
        {
            _ReplicationService = replicationService;
            _DatabaseService = databaseService;

            // SubscribeTo returns an object that allows further chaining, so all four handlers and
            // the event handler are registered on the same replication service during
            // construction.
            replicationService.SubscribeTo<StorageLocationUpdateReplicationArtefact>(ProcessStorageLocationUpdate)
                .SubscribeTo<RequestStorageLocationUpdateReplicationArtefact>(ProcessStorageLocationUpdateRequest)
                .SubscribeTo<ReleaseLargeFilesFromQuarantineReplicationArtefact>(ProcessReleaseLargeFilesRequest)
                .SubscribeTo<RemoveLargeFilesReplicationArtefact>(ProcessRemoveLargeFilesRequest)
                .ReplicationPartnerAdded += StorageService_ReplicationPartnerAdded;
        }

        private IEnumerable<Guid> ProcessReleaseLargeFilesRequest(ReplicationData<ReleaseLargeFilesFromQuarantineReplicationArtefact> data)
        {
            // The ids are copied into a list before the background task starts, so the task does
            // not depend on data being enumerated later.
            var filesToRelease = data.Artefacts.SelectMany(a => a.Artifact.FileIds).ToList();

            // The release runs in the background. Its failures are only logged, and every artefact
            // id is returned at once, whatever the outcome of the release.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    Trace.Verbose("Got a request to release these files from quarantine: {0}", filesToRelease.Join(","));
                    await ReleaseLargesFilesFromQuarantineAsync(filesToRelease, true);
                }
                catch (Exception exception)
                {
                    Trace.ExceptionAsWarning(1972, exception, "Some files could not be released from quarantine." +
                                                              "As a result, these files will remain inaccessible. Error: {0}", exception.Message);
                }
            });

            return data.Artefacts.Select(e => e.Id);
        }

        private void StorageService_ReplicationPartnerAdded(object sender, ReplicationPartnerAddedEventArgs e)
        {
            ReplicationConfiguration();
        }

        private IEnumerable<Guid> ProcessRemoveLargeFilesRequest(ReplicationData<RemoveLargeFilesReplicationArtefact> data)
        {
            // One removal task is started per artefact, keyed by artefact id. A duplicate artefact
            // id would make ToDictionary throw before any wait.
            var removalByArtefactId = data.Artefacts.ToDictionary(artefact => artefact.Id,
                artefact => RemoveLargesFilesAsync(artefact.Artifact.FileIds, CancellationToken.None));

            // RemoveLargesFilesAsync catches every exception and returns false, so this wait
            // blocks until all removals finish without throwing from them.
            Task.WaitAll(removalByArtefactId.Values.Cast<Task>().ToArray());

            //Order here only the folder where the removal was successfull to unsubscribe easier in one away change.
            return removalByArtefactId.Where(x=> x.Value.Result).Select(x => x.Key);
        }

        /// <summary>
        /// Deletes the AV scan schedules whose FolderId equals one of the given ids and saves that
        /// change before the base class removes the files. Any exception in either step is logged
        /// and turned into false, which keeps that artefact's id out of the acknowledged set.
        /// </summary>
        private async Task<bool> RemoveLargesFilesAsync(IEnumerable<string> filesToRemove, CancellationToken cancellationToken)
        {
            try
            {
                using (var context = _DatabaseService.Value.CreateDbContext<LargeFileDataContext>())
                {
                    context.AVScanSchedules.RemoveRange(context.AVScanSchedules.Where(x => filesToRemove.Any(y => y == x.FolderId)));
                    await context.SaveChangesAsync(cancellationToken);
                }

                await base.RemoveFilesAsync(filesToRemove, cancellationToken);
                return true;
            }
            catch (Exception ex)
            {
                Trace.ExceptionAsWarning(1972, ex, "Some files could not be removed from the Web Portal. "
                                                    + "As a result, these files will remain accessible until they are cleaned up automatically. Error: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only the last artefact is applied, because each one carries a whole storage location.
        /// With three updates in one batch, only the third is written, but all three ids are
        /// returned. An empty batch makes Last() throw InvalidOperationException.
        /// </summary>
        private IEnumerable<Guid> ProcessStorageLocationUpdate(ReplicationData<StorageLocationUpdateReplicationArtefact> data)
        {
            var artifact = data.Artefacts.Last();

            Configuration.Storage.Storage = artifact.Artifact.StorageLocation.ToConfigurationElement();
            UpdateBackendConfiguration();

            return data.Artefacts.Select(e => e.Id);
        }

        private IEnumerable<Guid> ProcessStorageLocationUpdateRequest(ReplicationData<RequestStorageLocationUpdateReplicationArtefact> data)
        {
            ReplicationConfiguration();
            return data.Artefacts.Select(e => e.Id);
        }

        /// <summary>
        /// Converts the configured storage element back into its replication form and broadcasts
        /// it. This mirrors the ToConfigurationElement conversion applied on receipt.
        /// </summary>
        private void ReplicationConfiguration()
        {
            _ReplicationService.Replicate(
                new StorageLocationUpdateReplicationArtefact(
                    Configuration.Storage.Storage.ToConfiguration()));
        }
    }
}
