using System;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Security;

namespace Portal.Code
{
    /// <summary>
    /// Schedules the malware scan of a large file: an entry in [LargeFile].[AVScanSchedule], which the file synchronisation
    /// service works off, and a signal that wakes its scan loop.
    /// </summary>
    [UsedImplicitly]
    internal sealed class LargeFileScanningService : ILargeFileScanningService
    {
        /// <summary>
        /// The event the scan loop of the file synchronisation service waits on.
        /// </summary>
        private const string ScanEventName = @"Global\EvdaDorFileSynchronizationAVScan";

        private readonly Lazy<IDatabaseService> _Database;
        private readonly Lazy<ISecureDataService> _SecureDataService;

        public LargeFileScanningService([NotNull] Lazy<IDatabaseService> database, [NotNull] Lazy<ISecureDataService> secureDataService)
        {
            _Database = database ?? throw new ArgumentNullException(nameof(database));
            _SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
        }

        public async Task ScheduleScanAsync(string id, DateTime scanDate, byte[] encryptionKey, bool releaseFromQuarantine)
        {
            using (LargeFileDataContext context = _Database.Value.CreateDbContext<LargeFileDataContext>())
            {
                context.AVScanSchedules.Add(new AVScanSchedule
                {
                    FolderId = id,
                    Created = DateTime.Now,
                    ScheduledScan = scanDate,
                    EncryptionKey = _SecureDataService.Value.Protect(encryptionKey),
                    ReleaseFromQuarantine = releaseFromQuarantine,
                    IsManuallyScheduled = false,
                });
                await context.SaveChangesAsync();
            }

            // Without a running file synchronisation service there is no event; its loop reads the table when it starts.
            if (EventWaitHandle.TryOpenExisting(ScanEventName, out EventWaitHandle scanEvent))
            {
                using (scanEvent)
                {
                    scanEvent.Set();
                }
            }
        }
    }
}
