using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// Where the file containers are kept, each under its folder id.
    /// </summary>
    public interface IStorageBackend
    {
        Task<IEnumerable<string>> EnumerateFilesAsync(CancellationToken cancellationToken);

        Task RemoveFilesAsync(IEnumerable<string> ids, CancellationToken cancellationToken);

        long GetContainerSize(string id);

        /// <summary>
        /// Opens the container; throws DirectoryNotFoundException or FileNotFoundException when it is missing.
        /// </summary>
        Stream OpenRead(string id);

        /// <summary>
        /// Opens the container for appending, creating it if needed.
        /// </summary>
        Stream OpenWrite(string id);
    }
}
