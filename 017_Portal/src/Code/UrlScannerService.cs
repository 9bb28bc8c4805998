/*
 * Checks a URL with every registered scanner and then follows HTTP redirects one hop at a time,
 * scanning each target before it is requested. On each hop the scanners run concurrently: any
 * malware verdict wins, a clean verdict from at least one scanner is enough to go on, and if every
 * scanner fails their exceptions are thrown together. A GET request carrying the caller's headers,
 * except Host, then shows whether the URL redirects. A 3xx response with a Location header moves
 * the loop to the next URL, while anything else ends with None.
 */
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Unity;

using Trace = InfiniTec.Diagnostics.Trace;

namespace Portal.Code
{
    internal class UrlScannerService : IUrlScannerService
    {
        /// <summary>
        /// The counter is decremented before each hop and TooManyRedirects is returned when it
        /// reaches 0. So at most 9 URLs are scanned: the original and 8 redirect targets.
        /// </summary>
        private const int MaxRedirects = 10;

        /// <summary>
        /// Used directly by both scan methods, so it must be assigned before any scan runs.
        /// </summary>
        internal static Trace Trace { get; set; }

        /// <summary>
        /// Invoked on every hop, so the set of scanners is enumerated afresh each time.
        /// </summary>
        private readonly Func<IEnumerable<IUrlScanner>> _UrlScanner;
        private readonly IHttpClientFactory _HttpClientFactory;

        /// <summary>
        /// The registration is named, so further scanners can be registered under other names
        /// alongside it.
        /// </summary>
        public static void RegisterDefaultScanners(IUnityContainer unityContainer)
        {
            unityContainer.RegisterType<IUrlScanner, CyrenUrlCategorizationService>("CyrenScanner");
        }

        public UrlScannerService(Func<IEnumerable<IUrlScanner>> urlScanner, IHttpClientFactory httpClientFactory)
        {
            _UrlScanner = urlScanner;
            _HttpClientFactory = httpClientFactory;
        }

        /// <inheritdoc />
        public async Task<ScanResult> ScanUrlAsync(Uri url, System.Collections.Specialized.NameValueCollection requestHeaders, CancellationToken cancellationToken)
        {
            // Since configuration for the http executions is very limited make sure that we aren't executing a http redirect when a malware url is provided

            using (TraceOperation trace = Trace.StartOperation("Scanning url {0}", url.AbsoluteUri))
            {
                // The loop depends on receiving 3xx responses itself instead of having them
                // followed, so that each target can be scanned first.
                HttpClient httpClient = _HttpClientFactory.CreateClient("NoFollow");

                int retriesLeft = MaxRedirects;
                do
                {
                    retriesLeft--;

                    if (retriesLeft == 0)
                    {
                        // Give up for safety reasons
                        return ScanResult.TooManyRedirects;
                    }

                    // Scanning comes before the request, so a URL flagged as malware is never
                    // fetched. If every scanner fails, the AggregateException propagates out of
                    // this method.
                    ScanResult urlScanResult = await ScanUrlInternalAsync(url, cancellationToken);

                    if (urlScanResult == ScanResult.MalwareDetected)
                    {
                        return ScanResult.MalwareDetected;
                    }

                    // Now do the actual request to the url so we are able to determinte if we have been redirected

                    Trace.Verbose("Probing URL using GET request");

                    HttpResponseMessage message;

                    try
                    {
                        HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                        // The caller's headers are copied except Host, which belongs to the
                        // caller's request and not to the target. TryAddWithoutValidation skips
                        // any header the request header collection cannot hold.
                        foreach (string key in requestHeaders)
                        {
                            if (string.Equals(key, "Host", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            requestMessage.Headers.TryAddWithoutValidation(key, requestHeaders[key]);
                        }

                        // Only the headers are needed to detect a redirect, so the response body
                        // is not awaited.
                        message = await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        // Any failure, including cancellation, is reported as ConnectionFailed
                        // instead of being thrown.
                        Trace.ExceptionAsVerbose(e, "Failed to check the url {0} for redirects. Error: {1}.", url, e.Message);
                        return ScanResult.ConnectionFailed;
                    }

                    Trace.Verbose("Status code: {0} - {1}", (int)message.StatusCode, message.ReasonPhrase);

                    // Example: a 200 or a 404 ends the loop with None, while a 301 or 302 goes on
                    // to the Location check.
                    if ((int)message.StatusCode < 300 ||
                        (int)message.StatusCode >= 400)
                    {
                        // No redirect, we are done here
                        break;
                    }

                    Uri newLocation = message.Headers.Location;
                    if (newLocation == null)
                    {
                        Trace.Verbose("Got a redirection, but the Location header is empty. Aborting.");
                        return ScanResult.None;
                    }

                    Trace.Verbose("Location header is {0}", newLocation);

                    // A relative Location such as /login is resolved against the URL just
                    // requested.
                    if (!newLocation.IsAbsoluteUri)
                    {
                        // Create absolute urls for relative locations
                        newLocation = new Uri(url, newLocation);
                    }

                    // Scan the target url
                    url = newLocation;

                    Trace.Verbose("New location to check: {0}", url);
                }
                while (true);

                return ScanResult.None;
            }
        }

        /// <summary>
        /// Each scanner's exception is captured in the tuple, so one failing scanner does not stop
        /// the others. All of them are awaited together.
        /// </summary>
        private async Task<ScanResult> ScanUrlInternalAsync(Uri url, CancellationToken cancellationToken)
        {
            (UrlScanResult?, Exception)[] results =
                await _UrlScanner()
                    .Select(async (IUrlScanner scanner) =>
                    {
                        try
                        {
                            Trace.Verbose("Executing scanner {0}", scanner.GetType().Name);
                            UrlScanResult urlScanResult = await scanner.ScanUrlAsync(url, cancellationToken);
                            Trace.Verbose("Scanner {0} evaluated to {1}", scanner.GetType().Name, urlScanResult);
                            return ((UrlScanResult?)urlScanResult, default(Exception));
                        }
                        catch (Exception e)
                        {
                            Trace.ExceptionAsVerbose(e, "Scanner {0} thew exception: {1}", scanner.GetType().Name, e.Message);
                            return (default, e);
                        }
                    })
                    .WhenAll(TaskExecutionMode.Parallel);

            // Set by any None verdict. A malware verdict still returns at once, even if another
            // scanner already reported None.
            bool noScannerReportedHarmfulContent = false;
            List<Exception> gatheredExceptions = new List<Exception>();
            foreach ((UrlScanResult? urlScanResult, Exception exception) in results)
            {
                if (urlScanResult != null)
                {
                    switch (urlScanResult.Value)
                    {
                        case UrlScanResult.None:
                            noScannerReportedHarmfulContent = true;
                            break;

                        case UrlScanResult.MalwareDetected:
                            return ScanResult.MalwareDetected;
                    }
                }
                else
                {
                    // A null result comes only from the catch branch, so the exception here is the
                    // one that scanner threw.
                    gatheredExceptions.Add(exception);
                }
            }

            if (noScannerReportedHarmfulContent)
            {
                Trace.Verbose("At least one scanner was executed and considered the url not harmful.");
                return ScanResult.None;
            }

            Trace.Verbose("All scanners threw exceptions.");
            throw new AggregateException(gatheredExceptions);
        }
    }
}
