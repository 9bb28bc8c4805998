using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Cyren;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Represents a virus scanner for previously uploaded files.
    /// </summary>
    [UsedImplicitly]
    public sealed class CyrenScanner : IAntivirusScanner
    {
        /// <summary>
        /// Creates a new instance of the <see cref="CyrenScanner" /> class.
        /// </summary>
        /// <param name="cyrenService">
        /// The service to use for classifications.
        /// </param>
        public CyrenScanner(ICyrenService cyrenService)
        {
            _CyrenService = cyrenService;
        }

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
        public Task<MalwareScanResult> ClassifyFileAsync(String path, CancellationToken cancellationToken)
        {
            // The lambda defers the call to the service, so the path and the token are captured
            // and the call starts only when the internal method invokes it.
            return ClassifyFileInternalAsync(() => _CyrenService.ClassifyFileAsync(path, cancellationToken));
        }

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
        public Task<MalwareScanResult> ClassifyFileAsync(Stream content, String fileName, CancellationToken cancellationToken)
        {
            return ClassifyFileInternalAsync(() => _CyrenService.ClassifyFileAsync(content, fileName, cancellationToken));
        }

        /// <summary>
        /// Analyzes the file for malicious content.
        /// </summary>
        /// <param name="classify">
        /// The service to call to start the file classification.
        /// </param>
        /// <returns>
        /// Returns the result of the malware scan.
        /// </returns>
        private static async Task<MalwareScanResult> ClassifyFileInternalAsync(Func<Task<FileClassificationResult>> classify)
        {
            // The service call is made only here, inside the await, so both public overloads share
            // one mapping from category to scan result.
            var classificationResult = await classify().ConfigureAwait(false);

            // Whitelisted and Unknown both map to success, so a file the scanner has no verdict
            // for is treated as clean and can leave quarantine.
            switch (classificationResult.Category)
            {
                case FileClassificationCategory.Whitelisted:
                case FileClassificationCategory.Unknown:
                    return MalwareScanResult.Success;
                case FileClassificationCategory.Blacklisted:
                    return MalwareScanResult.Malware;
                default:
                    // Any category other than the three handled ones fails in debug builds and
                    // becomes an error result in release builds, so a new verdict never counts as
                    // clean or malware by accident.
                    Debug.Fail("Unexpected verdict");
                    return new MalwareScanResult(MalwareScanOutcome.Error, "Verdict indicates an error.");
            }
        }

        /// <summary>
        /// Contains the service to use for classification of a file.
        /// </summary>
        private readonly ICyrenService _CyrenService;
    }
}
