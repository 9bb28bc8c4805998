/*
 * Contract that scans a URL asynchronously, with cancellation, returning a malware verdict.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Portal.Code
{
    public interface IUrlScanner
    {
        ValueTask<UrlScanResult> ScanUrlAsync(Uri url, CancellationToken cancellationToken);
    }
}
