using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

namespace Portal.Code
{
    public interface IUrlScannerService
    {
        /// <summary>
        /// Scans a URL and returns the scan result
        /// </summary>
        /// <param name="url">The Url to scan</param>
        /// <param name="requestHeaders">Additional request headers</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The scan result</returns>
        Task<ScanResult> ScanUrlAsync(Uri url, NameValueCollection requestHeaders, CancellationToken cancellationToken);
    }

    /// <summary>
    /// None means no problem was found. Every other member is either a detection or a reason the
    /// scan couldn't finish.
    /// </summary>
    public enum ScanResult
    {
        None,

        /// <summary>
        /// This is the only member that reports a finding. The others describe scan failures.
        /// </summary>
        MalwareDetected,

        TooManyRedirects,

        ConnectionFailed,

        ExceptionOccurred,

        Timeout,
    }
}
