using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// A backend that still holds metadata files of older versions beside the containers.
    /// </summary>
    public interface IStorageBackendWithLegacyMetadata : IStorageBackend
    {
        Task<IEnumerable<LargeFileInfo>> EnumerateLegacyMetadataAsync(CancellationToken cancellationToken);

        Task RemoveLegacyMetadataAsync(string id, CancellationToken cancellationToken);
    }
}
