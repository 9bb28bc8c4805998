using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// Stores the large files of the Web Portal: the containers in the configured backend, the metadata in the
    /// database.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Returns a new, unused folder id of eight characters.
        /// </summary>
        Task<string> CreateFileIdAsync();

        /// <summary>
        /// Whether the backend and the database can be reached.
        /// </summary>
        Task<bool> IsServiceAvailable();

        /// <summary>
        /// Lists the files with the given ids (all when null) that pass the filter; ExpiredFiles takes the lifetime.
        /// </summary>
        Task<IEnumerable<LargeFileInfo>> EnumerateFilesAsync(IEnumerable<string> ids = null, FileEnumerationFilter filter = FileEnumerationFilter.All, TimeSpan? lifeTime = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the metadata of a file, or null; uploads not yet complete only when includeIncomplete is set.
        /// </summary>
        Task<LargeFileInfo> GetMetaDataAsync(string id, bool includeIncomplete, CancellationToken cancellationToken = default);

        /// <summary>
        /// Opens the container to append a chunk of an upload, encrypted with the key when one is given.
        /// </summary>
        Task<Stream> GetContentWriteStreamAsync(string id, string fileName, byte[] encryptionKey, long size, CancellationToken cancellationToken);

        /// <summary>
        /// Marks an upload as complete.
        /// </summary>
        Task MarkFileAsReadyAsync(string id, bool quarantine, bool sendDownloadLinkOnly, long size, string mimeType);

        /// <summary>
        /// Opens the content of a file: the stored container for a synchronisation, else the content decrypted with
        /// the key. A quarantined file is opened only when allowQuarantined is set.
        /// </summary>
        Task<INamedStream> GetContentReadStreamAsync(string id, byte[] encryptionKey, bool allowQuarantined, StorageServiceRequestReason reason, CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes the files and their metadata.
        /// </summary>
        Task RemoveFilesAsync(IEnumerable<string> ids, CancellationToken cancellationToken);

        /// <summary>
        /// Releases the files from quarantine; with scanBeforeRelease, a file that has a scan scheduled is released by
        /// that scan once it finds the file clean.
        /// </summary>
        Task ReleaseLargesFilesFromQuarantineAsync(IEnumerable<string> ids, bool scanBeforeRelease, CancellationToken cancellationToken = default);

        /// <summary>
        /// Records the files of other roles that are to be fetched, each with the role it comes from, and returns
        /// the reservations made.
        /// </summary>
        Task<IEnumerable<LargeFileInfo>> CreateReservationsAsync(IEnumerable<RemoteLargeFileInfo> files, CancellationToken cancellationToken);

        /// <summary>
        /// Marks a reserved file as fetched: its content is now here.
        /// </summary>
        Task CompleteReservationAsync(string id, CancellationToken cancellationToken);
    }
}
