/*
 * Runs periodic maintenance for the Web Portal file store on top of the inherited storage service.
 * Expired files are removed by a recurring callback. Legacy large-file metadata held by the
 * storage backend is copied into the database. Only after that migration completes without
 * throwing is a daily sweep registered; the sweep deletes backend files that have no matching
 * database row. All three callbacks share one cancellation token source, so Shutdown stops every
 * later run, and Initialize must be called once after construction to register the first two
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.WebPortal;
using Trace = InfiniTec.Diagnostics.Trace;

using Unity;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    internal class FileSynchronizationStorageService : StorageService
    {
        /// <summary>
        /// Used both as the recurrence interval of the migration callback and as the retry delay
        /// quoted in its error message, so changing it changes both.
        /// </summary>
        private static readonly TimeSpan LegacyMetadataMigrationErrorDelay = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Resolved lazily: the configuration service is first created when a cleanup run reads
        /// DefaultFileLifeTime, not when this service is constructed.
        /// </summary>
        private readonly Lazy<IBasicWebPortalConfigurationService> _WebPortalConfigurationService;

        /// <summary>
        /// Owned by this instance and shared by all three callbacks. Once Shutdown cancels it,
        /// nothing resets it, so every later callback run returns false at its first check.
        /// </summary>
        private readonly CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The base storage path comes from the process's current working directory at construction
        /// time, one level up into App_Data\Files, not from the executable's location.
        /// </summary>
        public FileSynchronizationStorageService(
            IConfigurationManager configurationManager,
            IReplicationService replicationService,
            IUnityContainer unityContainer,
            IDiagnosticsService diagnosticsService,
            Lazy<IBasicWebPortalConfigurationService> webPortalConfigurationService,
            Lazy<Data.IDatabaseService> databaseService)
            : base(Path.GetFullPath(Path.Combine("..", "App_Data", "Files")), configurationManager, unityContainer, diagnosticsService, databaseService)
        {
            _WebPortalConfigurationService = webPortalConfigurationService;
        }

        /// <summary>
        /// The orphan sweep is not registered here. MigrateLargeFileMetadataAsync registers it
        /// after a completed migration, because until legacy metadata reaches the database, files
        /// described only by it would have no row and would be deleted as orphans. A backend
        /// without legacy metadata support returns before that point, so in that case the sweep is
        /// never registered.
        /// </summary>
        public void Initialize()
        {
            ScheduleCleanup();
            ScheduleLegacyLargeFileMetadataMigration();
        }

        private void ScheduleCleanup()
        {
            // Periodically verify files should still be available. Do this after 30 minutes to avoid concurrency issues
            // with tasks that were scheduled at "any" time. This way, tasks scheduled at for example 12:05 will reschedule 
            // the cleanup task to 12:05, 12:35, 13:05 and so on.
            Dispatcher.RegisterAsyncRecurringCallback(TimeSpan.FromMinutes(30), RemoveExpiredFilesAsync, TimeSpan.FromSeconds(30));
        }

        private void ScheduleOrphanedFilesCleanup()
        {
            Dispatcher.RegisterAsyncRecurringCallback(TimeSpan.FromDays(1), RemoveOrphanedFilesAsync, TimeSpan.Zero);
        }

        private void ScheduleLegacyLargeFileMetadataMigration()
        {
            Dispatcher.RegisterAsyncRecurringCallback(LegacyMetadataMigrationErrorDelay, MigrateLargeFileMetadataAsync, TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Only signals cancellation. Registered callbacks are not removed; they see the cancelled
        /// token and return false, and work already in flight stops where it observes the token.
        /// </summary>
        public void Shutdown()
        {
            _CancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Deletes the files that EnumerateFilesAsync reports as expired under the configured
        /// default lifetime. Cancellation, whether thrown as OperationCanceledException or as any
        /// other exception while the token is cancelled, returns false. Any other failure is logged
        /// as a warning and does not by itself end the recurring runs.
        /// </summary>
        private async Task<bool> RemoveExpiredFilesAsync()
        {
            if (_CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            CancellationToken cancellationToken = _CancellationTokenSource.Token;

            using (TraceOperation operation = Trace.StartOperation("Removing old data from Web Portal"))
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The Select is lazy: IDs are projected while RemoveFilesAsync enumerates
                    // them, still inside the same try block.
                    IEnumerable<string> filesToDelete = (await EnumerateFilesAsync(null, FileEnumerationFilter.ExpiredFiles, _WebPortalConfigurationService.Value.DefaultFileLifeTime, cancellationToken)).Select(f => f.Id);
                    await RemoveFilesAsync(filesToDelete, cancellationToken);
                }
                catch (ThreadAbortException)
                {
                    // Don't log this, the trace might be disposed
                }
                catch (OperationCanceledException)
                {
                    // In this case we're stopping prematurely due to cancellation
                    // in this case we should cancel eny further tasks
                    return false;
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    // In this case we're stopping prematurely due to cancellation
                    // in this case we should cancel eny further tasks
                    return false;
                }
                catch (Exception exception)
                {
                    Trace.ExceptionAsWarning(exception, "An unexpected error occured while cleaning up expired files on the Web Portal. Error: {0}", exception.Message);
                }
            }

            // Returns true after a normal run or after a logged error, and false if Shutdown was
            // called while the run was in progress.
            return !_CancellationTokenSource.IsCancellationRequested;
        }

        /// <summary>
        /// Returns true only when the migration threw, matching the error message that promises a
        /// retry after LegacyMetadataMigrationErrorDelay. It returns false when cancelled, when the
        /// backend lacks legacy metadata support, and after a completed migration, which also
        /// registers the orphan sweep.
        /// </summary>
        internal async Task<bool> MigrateLargeFileMetadataAsync()
        {
            if (_CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            if (!(Backend is IStorageBackendWithLegacyMetadata backend))
            {
                Trace.Verbose("Storage backend of type '{0}' doesn't support retrieval of legacy metadata, no migration possible.", Backend.GetType().FullName);
                return false;
            }

            Stopwatch watch = Stopwatch.StartNew();

            int convertedMetadataCount;

            try
            {
                // The container-size lookup is passed as a delegate so the internal method can
                // fill in sizes that the legacy metadata records as 0.
                convertedMetadataCount = await MigrateLargeFileMetadataInternalAsync(backend, id => Backend.GetContainerSize(id));
            }
            catch (Exception exception)
            {
                Trace.ExceptionAsError(exception, "Migration of legacy large file metadata failed: {0}\nMigration will be retried in {1} minutes.",
                    exception.Message, LegacyMetadataMigrationErrorDelay.TotalMinutes);
                return true;
            }

            if (convertedMetadataCount > 0)
            {
                Trace.Information("Finished migrating {0} legacy large file metadata elements in {1}.", convertedMetadataCount, watch.Elapsed);
            }
            else
            {
                Trace.Verbose("No legacy metadata elements have been migrated.");
            }

            // Registered even when zero elements were migrated; because the method then returns
            // false, this happens once per completed migration.
            ScheduleOrphanedFilesCleanup();
            return false;
        }

        /// <summary>
        /// Uses a single data context for the whole run. Legacy entries are converted to
        /// LargeFileMetadata and processed in partitions of 1000. Each entry's FolderId is looked
        /// up: missing rows are inserted, existing rows are overwritten field by field, and removal
        /// of the legacy copy is queued. After each partition the context is saved before any
        /// queued removal starts, so legacy metadata is removed only after its row has been
        /// written. Returns the number of entries inserted or updated.
        /// </summary>
        private async Task<int> MigrateLargeFileMetadataInternalAsync(IStorageBackendWithLegacyMetadata backend, Func<string, long> getContainerSize)
        {
            int convertedMetadataElements = 0;
            // Removals are stored as delegates rather than tasks, so none starts before
            // SaveChangesAsync has succeeded.
            List<Func<Task>> removeMetadataTasks = new List<Func<Task>>();
            using (LargeFileDataContext dbContext = CreateDataContext())
            {
                IEnumerable<LargeFileInfo> largeFilesInfos = await backend.EnumerateLegacyMetadataAsync(_CancellationTokenSource.Token);
                foreach (IEnumerable<LargeFileMetadata> metadataPartition in largeFilesInfos.Select(x => x.ToMetadata()).Partition(1000))
                {
                    foreach (LargeFileMetadata metadata in metadataPartition)
                    {
                        // One database query per entry; the result decides between insert and
                        // update.
                        LargeFileMetadata metadataElement = await dbContext.Metadata.FirstOrDefaultAsync(x => x.FolderId == metadata.FolderId, _CancellationTokenSource.Token);
                        if (metadataElement == null)
                        {
                            dbContext.Metadata.Add(metadata);
                        }
                        else
                        {
                            // ContainerSize is the only field not copied directly; it goes through
                            // DetermineContainerSize below. New rows added above keep the
                            // converted ContainerSize even when it is 0.
                            metadataElement.ContainerSize = DetermineContainerSize();
                            metadataElement.Filename = metadata.Filename;
                            metadataElement.Size = metadata.Size;
                            metadataElement.Status = metadata.Status;
                            metadataElement.Created = metadata.Created;
                            metadataElement.IsPersonalizationRequired = metadata.IsPersonalizationRequired;
                            metadataElement.IsQuarantined = metadata.IsQuarantined;
                            metadataElement.MimeType = metadata.MimeType;
                            metadataElement.RemoteWebPortalUrl = metadata.RemoteWebPortalUrl;
                        }

                        // The try/catch only covers exceptions thrown synchronously when the call
                        // starts. A task that faults later is not caught here and is left to the
                        // awaiting code in the batch loop.
                        removeMetadataTasks.Add(() =>
                        {
                            try
                            {
                                return backend.RemoveLegacyMetadataAsync(metadata.FolderId, _CancellationTokenSource.Token);
                            }
                            catch (Exception)
                            {
                                return Task.CompletedTask;
                            }
                        });

                        convertedMetadataElements++;

                        // Prefers the size stored in the legacy metadata. Only when that is 0 is
                        // the backend asked, and a failed lookup is logged at verbose level and
                        // stored as 0. For example, a legacy size of 0 with a backend answer of
                        // 4096 stores 4096, while a legacy size of 2048 is stored without asking
                        // the backend.
                        long DetermineContainerSize()
                        {
                            if (metadata.ContainerSize == 0)
                            {
                                try
                                {
                                    return getContainerSize(metadata.FolderId);
                                }
                                catch (Exception ex)
                                {
                                    Trace.ExceptionAsVerbose(ex, "Error retrieving container size for folder ID '{0}'", metadata.FolderId);
                                    return 0;
                                }
                            }

                            return metadata.ContainerSize;
                        }
                    }

                    if (convertedMetadataElements > 0)
                    {
                        // Writes the inserts and updates before any legacy copy is removed.
                        await dbContext.SaveChangesAsync(_CancellationTokenSource.Token);

                        // Queued removals start in groups of 16, and each group is awaited before
                        // the next begins; 40 queued removals run as 16, 16 and 8.
                        foreach (IEnumerable<Func<Task>> removeMetadataBatch in removeMetadataTasks.Partition(16))
                        {
                            await removeMetadataBatch.Select(x => x()).WhenAll();
                        }
                    }
                }
            }

            return convertedMetadataElements;
        }

        /// <summary>
        /// Lists every file ID in the backend, checks the IDs against the database FolderId column
        /// in partitions of 64, and deletes those with no row. Unlike the other callbacks it has no
        /// exception handling, so a failure leaves this method unhandled. It returns true after
        /// every completed run.
        /// </summary>
        private async Task<bool> RemoveOrphanedFilesAsync()
        {
            if (_CancellationTokenSource.IsCancellationRequested)
            {
                return false;
            }

            IEnumerable<string> backendFiles = await Backend.EnumerateFilesAsync(_CancellationTokenSource.Token);
            List<string> orphanedFiles = new List<string>();

            using (LargeFileDataContext dbContext = CreateDataContext())
            {
                foreach (IEnumerable<string> backendFilesPartition in backendFiles.Partition(64))
                {
                    // Materialized so the same IDs feed both the database query and the Except
                    // below without enumerating the partition twice, and so Contains can be
                    // translated into the SQL query.
                    IReadOnlyCollection<string> backendFilesPartitionMaterialized = backendFilesPartition.MaterializeIfRequired();
                    IQueryable<string> filesInDatabase = dbContext
                       .Metadata
                       .Where(x => backendFilesPartitionMaterialized.Contains(x.FolderId))
                       .Select(x => x.FolderId);
                    // The query runs when AddRange enumerates Except, which uses ordinal string
                    // equality and drops duplicates. For a partition a, b, c where only b has a
                    // row, a and c are added.
                    orphanedFiles.AddRange(backendFilesPartitionMaterialized.Except(filesInDatabase));
                }
            }

            if (orphanedFiles.Any())
            {
                Trace.Information("Removing {0} orphaned files from storage backend.", orphanedFiles.Count);
                // Orphans from all partitions are removed in one call, after the data context has
                // been disposed.
                await Backend.RemoveFilesAsync(orphanedFiles, _CancellationTokenSource.Token);
            }
            else
            {
                Trace.Verbose("No orphaned files found.");
            }

            return true;
        }
    }
}
