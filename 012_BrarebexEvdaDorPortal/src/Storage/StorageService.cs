/*
 * Keeps large files in two places that must stay in step: containers in an IStorageBackend and
 * LargeFileMetadata rows in the portal database. An upload creates an Uploading row and appends
 * chunks through GetContentWriteStreamAsync, then MarkFileAsReadyAsync sets it to Ok; only Ok rows
 * are readable. Files held by another role are first reserved as Ok rows carrying
 * RemoteWebPortalUrl, and CompleteReservationAsync clears that URL once the container is here.
 * Containers may be AES-CTR encrypted under a caller-supplied key, and synchronization reads
 * return them still encrypted.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Diagnostics;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.WebPortal;

using Unity;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// The storage of the large files: containers in the backend of the storage configuration (a local directory
    /// or UNC share, else the given root path), metadata and scan schedule in the portal database.
    /// </summary>
    public abstract class StorageService : IStorageService
    {
        /// <summary>
        /// Thirty-six characters; each id character is one random byte taken modulo 36.
        /// </summary>
        private const string FileIdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        private readonly string _RootPath;
        private readonly Lazy<IDatabaseService> _DatabaseService;

        protected StorageService(
            string rootPath,
            IConfigurationManager configurationManager,
            IUnityContainer unityContainer,
            IDiagnosticsService diagnosticsService,
            Lazy<IDatabaseService> databaseService)
        {
            _RootPath = rootPath;
            _DatabaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
            Trace = new Trace("Brarebex.EvdaDor.Portal.Storage");
            diagnosticsService?.RegisterTraceCategory("Storage", Trace);
            Configuration = StorageServiceConfigurationSection.Open(configurationManager) ?? StorageServiceConfigurationSection.Create(configurationManager);
            UpdateBackendConfiguration();
        }

        protected Trace Trace { get; }

        protected StorageServiceConfigurationSection Configuration { get; }

        /// <summary>
        /// Replaced by UpdateBackendConfiguration; every operation reads it anew, so a rebuilt
        /// backend takes effect on the next call.
        /// </summary>
        protected IStorageBackend Backend { get; private set; }

        /// <summary>
        /// Builds the backend anew from the configured storage location.
        /// </summary>
        protected void UpdateBackendConfiguration()
        {
            // No configured location falls back to the constructor's root path. The catch-all
            // LargeFileStorageConfigurationElement case must stay after the two concrete ones,
            // since it also matches them; any other location type throws.
            switch (Configuration.Storage.Storage)
            {
                case null:
                    Backend = new FileSystemStorageBackend(_RootPath);
                    break;
                case LocalDirectoryFileStorageConfigurationElement local:
                    Backend = new FileSystemStorageBackend(local.Path);
                    break;
                case NetworkShareFileStorageConfigurationElement share:
                    Backend = new FileSystemStorageBackend(share.UncPath);
                    break;
                case LargeFileStorageConfigurationElement other:
                    throw new NotSupportedException($"The storage location '{other.GetType().Name}' has no backend here.");
            }

            Trace.Verbose("Storage backend is {0}", Backend.GetType().Name);
        }

        /// <summary>
        /// Each operation opens and disposes its own context, so no tracked state survives between
        /// calls.
        /// </summary>
        protected LargeFileDataContext CreateDataContext() => _DatabaseService.Value.CreateDbContext<LargeFileDataContext>();

        /// <summary>
        /// Draws ids until one is unused by both a container folder and a metadata row. Example:
        /// bytes 40, 3, … give 40 % 36 = 4 → 'E', then 3 → 'D'. The backend list is read once
        /// before the loop, while the database is asked for every candidate.
        /// </summary>
        public async Task<string> CreateFileIdAsync()
        {
            IEnumerable<string> containers = await Backend.EnumerateFilesAsync(CancellationToken.None);
            using (LargeFileDataContext context = CreateDataContext())
            using (var random = RandomNumberGenerator.Create())
            {
                while (true)
                {
                    var bytes = new byte[8];
                    random.GetBytes(bytes);
                    string id = new string(bytes.Select(b => FileIdCharacters[b % FileIdCharacters.Length]).ToArray());
                    if (!containers.Contains(id) && !await context.Metadata.AnyAsync(m => m.FolderId == id))
                    {
                        return id;
                    }
                }
            }
        }

        /// <summary>
        /// Touches both the backend and the database; any exception from either is logged and
        /// reported as false rather than thrown.
        /// </summary>
        public async Task<bool> IsServiceAvailable()
        {
            try
            {
                await Backend.EnumerateFilesAsync(CancellationToken.None);
                using (LargeFileDataContext context = CreateDataContext())
                {
                    await context.Metadata.AnyAsync();
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.ExceptionAsWarning(ex, "The storage is not available: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one database query from the optional id list and the filter, and returns
        /// LargeFileInfo copies. A null id list means all files; filter All adds no condition.
        /// </summary>
        public async Task<IEnumerable<LargeFileInfo>> EnumerateFilesAsync(IEnumerable<string> ids = null, FileEnumerationFilter filter = FileEnumerationFilter.All, TimeSpan? lifeTime = null, CancellationToken cancellationToken = default)
        {
            using (LargeFileDataContext context = CreateDataContext())
            {
                IQueryable<LargeFileMetadata> query = context.Metadata;
                if (ids != null)
                {
                    // Copied to a list so Entity Framework can translate Contains into SQL.
                    List<string> idList = ids.ToList();
                    query = query.Where(m => idList.Contains(m.FolderId));
                }

                switch (filter)
                {
                    case FileEnumerationFilter.WithContent:
                        query = query.Where(m => m.Status == LargeFileStatus.Ok);
                        break;
                    case FileEnumerationFilter.ExpiredFiles:
                        // ExpiredFiles requires lifeTime and throws without it. Example: lifeTime
                        // of 7 days returns files created before now minus 7 days, whatever their
                        // status.
                        DateTime expiry = Time.Now() - (lifeTime ?? throw new ArgumentNullException(nameof(lifeTime)));
                        query = query.Where(m => m.Created < expiry);
                        break;
                }

                // The rows are loaded before the context is disposed, and the converted list does
                // not depend on it.
                return (await query.ToListAsync(cancellationToken)).Select(m => m.ToInfo()).ToList();
            }
        }

        public async Task<LargeFileInfo> GetMetaDataAsync(string id, bool includeIncomplete, CancellationToken cancellationToken = default)
        {
            using (LargeFileDataContext context = CreateDataContext())
            {
                LargeFileMetadata metadata = await context.Metadata.FirstOrDefaultAsync(m => m.FolderId == id, cancellationToken);
                // A row that is not Ok counts as absent unless includeIncomplete is set.
                return metadata != null && (includeIncomplete || metadata.Status == LargeFileStatus.Ok) ? metadata.ToInfo() : null;
            }
        }

        public async Task<Stream> GetContentWriteStreamAsync(string id, string fileName, byte[] encryptionKey, long size, CancellationToken cancellationToken)
        {
            using (LargeFileDataContext context = CreateDataContext())
            {
                LargeFileMetadata metadata = await context.Metadata.FirstOrDefaultAsync(m => m.FolderId == id, cancellationToken);
                if (metadata == null)
                {
                    // The first chunk creates the row as Uploading, stamped with the current time.
                    metadata = context.Metadata.Add(new LargeFileMetadata { FolderId = id, Created = Time.Now(), Status = LargeFileStatus.Uploading });
                }

                metadata.Filename = fileName;
                // Size and ContainerSize grow by each chunk's announced size until
                // MarkFileAsReadyAsync overwrites them.
                metadata.Size += size;
                metadata.ContainerSize += size;
                await context.SaveChangesAsync(cancellationToken);
            }

            Stream container = Backend.OpenWrite(id);
            // The row is saved before the container is opened. Encryption starts at the current
            // container length, so each appended chunk continues the same keystream as a single
            // write would have.
            return encryptionKey == null ? container : new AesCtrStream(container, encryptionKey, id, container.Length);
        }

        public async Task MarkFileAsReadyAsync(string id, bool quarantine, bool sendDownloadLinkOnly, long size, string mimeType)
        {
            using (LargeFileDataContext context = CreateDataContext())
            {
                // FirstAsync throws when the row does not exist. Size becomes the given final size
                // and ContainerSize the actual container length, replacing the sums built up by
                // the chunks.
                LargeFileMetadata metadata = await context.Metadata.FirstAsync(m => m.FolderId == id);
                metadata.Status = LargeFileStatus.Ok;
                metadata.IsQuarantined = quarantine;
                metadata.Size = size;
                metadata.ContainerSize = Backend.GetContainerSize(id);
                metadata.MimeType = mimeType;
                await context.SaveChangesAsync();
            }
        }

        public async Task<INamedStream> GetContentReadStreamAsync(string id, byte[] encryptionKey, bool allowQuarantined, StorageServiceRequestReason reason, CancellationToken cancellationToken = default)
        {
            // Uploading rows count as missing here, so an unfinished file cannot be downloaded.
            LargeFileInfo info = await GetMetaDataAsync(id, false, cancellationToken) ?? throw new FileNotFoundException("The file is not in the storage.", id);
            if (info.IsQuarantined && !allowQuarantined)
            {
                throw new FileQuarantinedException();
            }

            Stream container = Backend.OpenRead(id);
            // Other roles copy the container as it is stored.
            return new NamedStream(info.FileName,
                encryptionKey == null || reason == StorageServiceRequestReason.Synchronization ? container : new AesCtrStream(container, encryptionKey, id, 0));
        }

        public async Task RemoveFilesAsync(IEnumerable<string> ids, CancellationToken cancellationToken)
        {
            // An empty list returns before any database or backend work.
            List<string> idList = ids.ToList();
            if (idList.Count == 0)
            {
                return;
            }

            using (LargeFileDataContext context = CreateDataContext())
            {
                // Rows are deleted and saved before the containers are removed, so a file
                // disappears from every listing first.
                context.Metadata.RemoveRange(context.Metadata.Where(m => idList.Contains(m.FolderId)));
                await context.SaveChangesAsync(cancellationToken);
            }

            await Backend.RemoveFilesAsync(idList, cancellationToken);
            Trace.Verbose("Removed files {0}", string.Join(", ", idList));
        }

        public async Task ReleaseLargesFilesFromQuarantineAsync(IEnumerable<string> ids, bool scanBeforeRelease, CancellationToken cancellationToken = default)
        {
            List<string> idList = ids.ToList();
            using (LargeFileDataContext context = CreateDataContext())
            {
                if (scanBeforeRelease)
                {
                    // With scanBeforeRelease, files that already have a scan schedule are marked
                    // for release after it and their ScheduledScan cleared; they leave idList and
                    // stay quarantined for now. Files without a schedule are released at once
                    // below, as are all files when no scan is asked for.
                    List<AVScanSchedule> scans = await context.AVScanSchedules.Where(s => idList.Contains(s.FolderId)).ToListAsync(cancellationToken);
                    foreach (AVScanSchedule scan in scans)
                    {
                        scan.ReleaseFromQuarantine = true;
                        scan.ScheduledScan = null;
                    }

                    idList = idList.Except(scans.Select(s => s.FolderId)).ToList();
                }

                foreach (LargeFileMetadata metadata in await context.Metadata.Where(m => idList.Contains(m.FolderId)).ToListAsync(cancellationToken))
                {
                    metadata.IsQuarantined = false;
                }

                // The schedule changes and the releases are saved together in one call.
                await context.SaveChangesAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Adds one Ok row per remote file, with RemoteWebPortalUrl set to its role, so the file is
        /// listed before its content arrives. Ids already in the database or earlier in the same
        /// batch are skipped, and all new rows are saved at once. The URL also keeps these rows out
        /// of what other roles copy through GetMissingFilesAsync.
        /// </summary>
        public async Task<IEnumerable<LargeFileInfo>> CreateReservationsAsync(IEnumerable<RemoteLargeFileInfo> files, CancellationToken cancellationToken)
        {
            var reservations = new List<LargeFileInfo>();
            using (LargeFileDataContext context = CreateDataContext())
            {
                foreach (RemoteLargeFileInfo file in files)
                {
                    string id = file.Info.Id;
                    if (reservations.Any(r => r.Id == id) || await context.Metadata.AnyAsync(m => m.FolderId == id, cancellationToken))
                    {
                        continue;
                    }

                    LargeFileMetadata metadata = file.Info.ToMetadata();
                    metadata.Status = LargeFileStatus.Ok;
                    metadata.RemoteWebPortalUrl = file.RoleAddress.AbsoluteUri;
                    context.Metadata.Add(metadata);
                    reservations.Add(metadata.ToInfo());
                }

                await context.SaveChangesAsync(cancellationToken);
            }

            return reservations;
        }

        /// <summary>
        /// Expects the row and the transferred container to exist; clearing the URL marks the
        /// content as local, and ContainerSize is set from the actual container file.
        /// </summary>
        public async Task CompleteReservationAsync(string id, CancellationToken cancellationToken)
        {
            using (LargeFileDataContext context = CreateDataContext())
            {
                LargeFileMetadata metadata = await context.Metadata.FirstAsync(m => m.FolderId == id, cancellationToken);
                metadata.RemoteWebPortalUrl = null;
                metadata.ContainerSize = Backend.GetContainerSize(id);
                await context.SaveChangesAsync(cancellationToken);
            }
        }
    }
}
