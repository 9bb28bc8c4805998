using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Brarebex.EvdaDor.Portal.Storage;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Talks to the other Web Portal roles of the installation.
    /// </summary>
    public interface IIntraWebRoleService
    {
        /// <summary>
        /// Whether other roles are configured.
        /// </summary>
        bool AreOtherRolesPresent { get; }

        /// <summary>
        /// Returns the complete files the other roles hold that are not among the local files, each with its role.
        /// </summary>
        Task<IEnumerable<RemoteLargeFileInfo>> GetMissingFilesAsync(IEnumerable<LargeFileInfo> localFiles, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the metadata of the file of the (URL token) folder id from the first role that has it, or null.
        /// </summary>
        Task<LargeFileInfo> GetMetaDataFromOtherRolesAsync(string folder, CancellationToken cancellationToken);

        /// <summary>
        /// Opens the file of the (URL token) folder id on the first role that has it, or returns null.
        /// </summary>
        Task<INamedStream> GetFileFromOtherRolesAsync(string folder, CancellationToken cancellationToken);

        /// <summary>
        /// Whether the bearer token was made by a role of this installation.
        /// </summary>
        bool AuthenticateWebRole(string token);
    }
}
