using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Represents a virus scanner for previously uploaded files.
    /// </summary>
    public interface IAntivirusScanner
    {
        /// <summary>
        /// Analyzes the file for malicious content.
        /// </summary>
        /// <param name="path">
        /// The absolute path to the file that has to be examined.
        /// </param>
        /// <param name="cancellationToken">
        /// A token that will be invoked by the system if the operation should be aborted.
        /// </param>
        /// <returns>
        /// Returns the result of the malware scan.
        /// </returns>
        Task<MalwareScanResult> ClassifyFileAsync(string path, CancellationToken cancellationToken);

        /// <summary>
        /// Analyzes the file for malicious content.
        /// </summary>
        /// <param name="content">
        /// The stream that holds the content of the file that has to be examined.
        /// </param>
        /// <param name="fileName">
        /// The name of this piece of content.
        /// This is only used for diagnostict purposes.
        /// </param>
        /// <param name="cancellationToken">
        /// A token that will be invoked by the system if the operation should be aborted.
        /// </param>
        /// <returns>
        /// Returns the result of the malware scan.
        /// </returns>
        Task<MalwareScanResult> ClassifyFileAsync(Stream content, string fileName, CancellationToken cancellationToken);
    }
}
