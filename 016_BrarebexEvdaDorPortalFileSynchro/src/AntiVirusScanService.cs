/*
 * Runs a background loop that takes due antivirus scan schedule rows from the database, scans the
 * stored file each row points to, and reports the outcome through the replication service. Start
 * stores the trace and launches PerformAVScanAsync on the thread pool. Each pass opens a fresh
 * data context, picks the oldest due entry and hands it to PerformAntiVirusScanAsync, then deletes
 * the row on success or pushes it five minutes ahead on failure. When nothing is due, the loop
 * sleeps on a named global event for at most one minute, so another process can wake it early by
 * setting that event.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Threading;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    internal class AntiVirusScanService : IAntiVirusScanService
    {
        private readonly Lazy<IDatabaseService> _DatabaseService;
        /// <summary>
        /// Factory for the wake-up event; it is called once per loop run, and the loop disposes the
        /// handle when it ends.
        /// </summary>
        [NotNull] private readonly Func<EventWaitHandle> _CreateEventWaitHandle;
        private readonly Lazy<IAntivirusScanner> _AntivirusScanner;
        private readonly Lazy<IStorageService> _StorageService;
        private readonly IReplicationService _ReplicationService;
        private readonly Lazy<ISecureDataService> _SecureDataService;
        private readonly Lazy<IBasicWebPortalConfigurationService> _WebPortalConfiguration;

        // Created at Start
        private Trace _Trace;

        /// <summary>
        /// Supplies the built-in named-event factory and forwards all other arguments to the
        /// internal constructor.
        /// </summary>
        public AntiVirusScanService(
            [NotNull] Lazy<IDatabaseService> databaseService,
            Lazy<IAntivirusScanner> antivirusScanner,
            Lazy<IStorageService> storageService,
            IReplicationService replicationService,
            [NotNull] Lazy<ISecureDataService> secureDataService,
            Lazy<IBasicWebPortalConfigurationService> webPortalConfiguration) : this(CreateEventWaitHandle, databaseService, antivirusScanner, storageService, replicationService, secureDataService, webPortalConfiguration)
        {
        }

        /// <summary>
        /// Only the database, handle factory and secure data arguments are null-checked; the others
        /// are stored as given.
        /// </summary>
        internal AntiVirusScanService(
            [NotNull] Func<EventWaitHandle> createEventWaitHandle,
            [NotNull] Lazy<IDatabaseService> databaseService,
            Lazy<IAntivirusScanner> antivirusScanner,
            Lazy<IStorageService> storageService,
            IReplicationService replicationService,
            [NotNull] Lazy<ISecureDataService> secureDataService,
            Lazy<IBasicWebPortalConfigurationService> webPortalConfiguration)
        {
            _DatabaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
            _CreateEventWaitHandle = createEventWaitHandle ?? throw new ArgumentNullException(nameof(createEventWaitHandle));
            _AntivirusScanner = antivirusScanner;
            _StorageService = storageService;
            _ReplicationService = replicationService;
            _SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
            _WebPortalConfiguration = webPortalConfiguration;
        }

        /// <summary>
        /// Returns immediately without keeping the task, so each call starts another independent
        /// loop that shares the same trace field.
        /// </summary>
        public void Start(Trace trace, CancellationToken cancellationToken)
        {
            _Trace = trace;

            Task.Run(() => PerformAVScanAsync(cancellationToken));
        }

        private async Task PerformAVScanAsync(CancellationToken cancellationToken)
        {
            // The handle lives for the whole loop; because it is auto-reset, one Set wakes one
            // wait and then clears itself.
            using (EventWaitHandle handle = _CreateEventWaitHandle())
            {
                while (true)
                {
                    try
                    {
                        // Checked at the top of every pass, so a cancelled token ends the loop
                        // before any database work.
                        cancellationToken.ThrowIfCancellationRequested();

                        using (LargeFileDataContext context = _DatabaseService.Value.CreateDbContext<LargeFileDataContext>())
                        {
                            // An entry is due if it was never scheduled (null) or its time has
                            // passed; ordering by ScheduledScan picks the oldest one, and only one
                            // entry is processed per pass.
                            AVScanSchedule entry = await context.AVScanSchedules.Where(e => e.ScheduledScan == null || e.ScheduledScan < DateTime.Now)
                                                                                .OrderBy(e => e.ScheduledScan)
                                                                                .FirstOrDefaultAsync(cancellationToken);

                            if (entry == null)
                            {
                                // Nothing is due, so the loop sleeps until the next scheduled
                                // entry or one minute, whichever is sooner, then queries again; a
                                // zero wait skips the sleep and loops straight away.
                                TimeSpan waitingSpan = await GetWaitingTimeSpanAsync(cancellationToken, context);

                                if (waitingSpan > TimeSpan.Zero)
                                {
                                    await handle.WaitOneAsync(waitingSpan, cancellationToken);
                                }

                                continue;
                            }

                            MalwareScanResult result = await PerformAntiVirusScanAsync(entry, cancellationToken);

                            // Success deletes the schedule row; any failure, including a missing
                            // file, keeps the row and retries five minutes later, so a failure at
                            // time T makes it due again at T plus 5 minutes.
                            if (result.FailureReason == MalwareScanFailure.NoFailure)
                            {
                                context.AVScanSchedules.Remove(entry);
                            }
                            else
                            {
                                entry.ScheduledScan = Time.Now().AddMinutes(5);
                            }

                            // One save per pass commits either the removal or the new retry time.
                            await context.SaveChangesAsync(cancellationToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation in any form ends the loop quietly: thrown directly, wrapped
                        // in an AggregateException, or any error raised after the token was
                        // cancelled.
                        return;
                    }
                    catch (AggregateException aggregateException) when (aggregateException.InnerException is OperationCanceledException)
                    {
                        return;
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other error, such as a database fault, is logged, and the loop
                        // retries after one minute instead of stopping.
                        TimeSpan delay = TimeSpan.FromMinutes(1);

                        _Trace.ExceptionAsWarning(34893, ex, "An unhandled error occurred during the malware scan. Waiting {0} before retrying...", delay);

                        await Task.Delay(delay, cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the time until the earliest ScheduledScan to between zero and one minute: an
        /// entry due in 20 s gives 20 s, one due in 10 min gives 1 min, and one already past gives
        /// zero. With no rows, or an earliest row whose ScheduledScan is null, the difference is
        /// null and the result is one minute.
        /// </summary>
        private async Task<TimeSpan> GetWaitingTimeSpanAsync(CancellationToken cancellationToken, LargeFileDataContext context)
        {
            AVScanSchedule earliest = await context.AVScanSchedules.OrderBy(e => e.ScheduledScan).FirstOrDefaultAsync(cancellationToken);

            TimeSpan? waitingSpan = (earliest?.ScheduledScan - Time.Now()) ?? TimeSpan.FromMinutes(1);

            if (waitingSpan > TimeSpan.FromMinutes(1))
            {
                waitingSpan = TimeSpan.FromMinutes(1);
            }

            else if (waitingSpan < TimeSpan.Zero)
            {
                waitingSpan = TimeSpan.Zero;
            }

            TimeSpan delay = waitingSpan ?? TimeSpan.FromMinutes(1);

            _Trace.Verbose("Waiting for {0} before checking for new AV scan schedules.", delay);
            return delay;
        }

        /// <summary>
        /// Creates the named global auto-reset event, initially unset, that the scan loop waits on.
        /// </summary>
        private static EventWaitHandle CreateEventWaitHandle()
        {
            // Mono maps no NT SERVICE account, so the handle is made there without access rules.
            if (Type.GetType("Mono.Runtime") != null)
                return new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\EvdaDorFileSynchronizationAVScan");

            // On Windows the event gets access rules: the intranet-role service account may set it
            // and wait on it, and the corporate-role account gets full control.
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(new EventWaitHandleAccessRule(ServiceManagement.GetServiceAccountPrincipal(EvdaDorRoles.IntranetRole), EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow));
            security.AddAccessRule(new EventWaitHandleAccessRule(ServiceManagement.GetServiceAccountPrincipal(EvdaDorRoles.CorporateRole), EventWaitHandleRights.FullControl, AccessControlType.Allow));

            // If an event with this name already exists, the existing one is opened instead, and
            // the created-new flag is discarded.
            return new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\EvdaDorFileSynchronizationAVScan", out bool _, security);
        }

        /// <summary>
        /// Scans one scheduled folder and reports the outcome by replication, both on the normal
        /// path and in each catch; the returned FailureReason decides whether the caller deletes
        /// the row or retries it.
        /// </summary>
        private async Task<MalwareScanResult> PerformAntiVirusScanAsync(AVScanSchedule entry, CancellationToken cancellationToken)
        {
            using (TraceOperation _ = _Trace.StartOperation("Performing malware scan for {0}", entry.Id))
            {
                try
                {
                    // A null result means no file is stored for the folder; that case is reported
                    // with a default result and released set to false.
                    LargeFileInfo info = await _StorageService.Value.GetMetaDataAsync(entry.FolderId, false, cancellationToken);

                    MalwareScanResult result;
                    bool released;

                    if (info != null)
                    {
                        // The file is scanned only if the portal configuration enables the scanner
                        // or the entry was queued manually. Otherwise it is marked released
                        // without a scan, and the default result, whose MalwareFound is null,
                        // skips the quarantine release below.
                        if (_WebPortalConfiguration.Value.UseCyrenAntivirus || entry.IsManuallyScheduled)
                        {
                            _Trace.Verbose("Scanning file {0} for malware. Size: {1}.", info.FileName, info.Size);
                            // The entry's stored key is unprotected before the content is read,
                            // and the stream is disposed right after classification.
                            using (INamedStream content = await _StorageService.Value.GetContentReadStreamAsync(entry.FolderId, _SecureDataService.Value.UnprotectBuffer(entry.EncryptionKey), true, StorageServiceRequestReason.ClientCommunication, cancellationToken))
                            {
                                result = await _AntivirusScanner.Value.ClassifyFileAsync(content.Stream, info.FileName, cancellationToken);
                                _Trace.Verbose("Malware scan result: {0}", result);
                            }

                            released = false;
                            // Only a definite positive verdict deletes the file; a null
                            // MalwareFound, meaning no verdict, leaves it in place.
                            if (result.MalwareFound.HasValue && result.MalwareFound.Value)
                            {
                                _Trace.Verbose("Removing file");
                                await _StorageService.Value.RemoveFilesAsync(new[] { entry.FolderId }, cancellationToken);
                            }
                        }
                        else
                        {
                            released = true;
                            result = default(MalwareScanResult);
                        }

                        // A release needs both a definite clean verdict and the entry's release
                        // flag; files with malware found or no verdict stay unreleased.
                        if (result.MalwareFound.HasValue && !result.MalwareFound.Value && entry.ReleaseFromQuarantine)
                        {
                            _Trace.Verbose("Releasing file from quarantine");
                            await _StorageService.Value.ReleaseLargesFilesFromQuarantineAsync(new[] { entry.FolderId }, false, cancellationToken);

                            released = true;
                        }
                    }
                    else
                    {
                        result = default(MalwareScanResult);
                        released = false;
                    }

                    _Trace.Verbose("Updating status on Intranet Role. Id: {0}; Filename: {1}; Result: {2}; Released from quarantine: {3}.", entry.Id, info?.FileName, result, released);
                    // The artefact carries the verdict, the release state and any failure reason
                    // to the intranet side.
                    _ReplicationService.Replicate(new AntiVirusScanResultReplicationArtefact(entry.FolderId, result.MalwareFound, released, result.FailureReason, result.FailureMessage));

                    return result;
                }
                catch (DirectoryNotFoundException e)
                {
                    // A missing folder or file is reported as FileMissing with no verdict, and the
                    // caller keeps the entry for a retry.
                    _ReplicationService.Replicate(new AntiVirusScanResultReplicationArtefact(entry.FolderId, null, released: false, MalwareScanFailure.FileMissing, e.Message));
                    return new MalwareScanResult(MalwareScanFailure.FileMissing);
                }
                catch (FileNotFoundException e)
                {
                    _ReplicationService.Replicate(new AntiVirusScanResultReplicationArtefact(entry.FolderId, null, released: false, MalwareScanFailure.FileMissing, e.Message));
                    return new MalwareScanResult(MalwareScanFailure.FileMissing);
                }
                catch (Exception ex)
                {
                    // Any other error is logged and reported as AnotherProcessError with the
                    // exception message, which also makes the caller reschedule the entry.
                    _Trace.ExceptionAsWarning(2322, ex, "An attempt to scan the file in directory {0} for viruses. Error: {1}", entry.FolderId, ex.Message);
                    _ReplicationService.Replicate(new AntiVirusScanResultReplicationArtefact(entry.FolderId, null, released: false, MalwareScanFailure.AnotherProcessError, ex.Message));
                    return new MalwareScanResult(MalwareScanFailure.AnotherProcessError, ex.Message);
                }
            }
        }
    }
}
