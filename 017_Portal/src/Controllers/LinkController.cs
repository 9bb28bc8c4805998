/*
 * Decides whether a visitor may follow a protected link, then redirects them, blocks them or shows
 * a result view. The GET action decodes the id into a SafeguardUrl and applies checks in a fixed
 * order: length, domain whitelist, enabled flag, then a malware scan bounded by a timeout. Visits
 * are reported through the replication service. If the scan fails or times out, the view receives
 * an override token. Posting that token back within an hour redirects without a new scan. Embedded
 * links get bare HTTP status codes instead of views.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using HttpGetAttribute = System.Web.Mvc.HttpGetAttribute;
using HttpPostAttribute = System.Web.Mvc.HttpPostAttribute;

using InfiniTec.Diagnostics;

using Brarebex;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.UrlSafeguard;
using Brarebex.EvdaDor.WebPortal;

using Portal.Code;

namespace Portal.Controllers
{
    public class LinkController : PortalController
    {
        /// <summary>
        /// Purpose string passed to both MachineKey.Protect and Unprotect. A token protected under
        /// one purpose cannot be unprotected under another, so CreateOverrideToken and the POST
        /// action must both use this value.
        /// </summary>
        private const string LinkVerificationOverride = "LinkVerificationOverride";

        /// <summary>
        /// Public and mutable, and read each time a GET scan starts, so a change affects later
        /// requests. The scan stops at whichever comes first: this limit or the request's own
        /// cancellation.
        /// </summary>
        public static TimeSpan UrlScannerTimeout = TimeSpan.FromSeconds(10);

        private static readonly Trace _Trace = new Trace("LinkController");

        /// <summary>
        /// Each dependency is wrapped in Lazy, so a service is created only when a code path reads
        /// its Value. A request that ends at the whitelist check never touches the scanner or the
        /// replication service.
        /// </summary>
        public LinkController([NotNull] Lazy<ISecureDataService> secureDataService,
            [NotNull] Lazy<IReplicationService> replicationService,
            [NotNull] Lazy<IUrlScannerService> urlScanners,
            [NotNull] Lazy<IUrlSafeguardWhitelistService> urlSafeguardWhitelistService,
            [NotNull] Lazy<Brarebex.EvdaDor.Net.IPublicSuffixList> publicSuffixList)
        {
            _SecureDataService = secureDataService;
            _ReplicationService = replicationService;
            _UrlScanners = urlScanners;
            _UrlSafeguardWhitelistService = urlSafeguardWhitelistService;
            _PublicSuffixList = publicSuffixList;
        }

        /// <summary>
        /// Registers the trace under the "URL Safeguard" category and gives UrlScannerService the
        /// same Trace instance, so scanner messages appear alongside this controller's messages.
        /// </summary>
        public static void Initialize([NotNull] IDiagnosticsService diagnosticsService)
        {
            diagnosticsService.RegisterTraceCategory("URL Safeguard", _Trace);
            UrlScannerService.Trace = _Trace;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ValidateLink([FromUri] string id, [FromBody] UrlSafeguardValidationModel model)
        {
            // Unlike the GET action, this decodes the whole id without the trailing-character
            // trimming done by GetSafeguardUrlOrNull.
            SafeguardUrl url = new SafeguardUrl(HttpServerUtility.UrlTokenDecode(id), _SecureDataService.Value);

            // The token unprotects to the 8-byte tick count of an expiry time. For example, a
            // token created at 10:00 UTC holds 11:00 and is honoured until then.
            if (new DateTime(BitConverter.ToInt64(System.Web.Security.MachineKey.Unprotect(Convert.FromBase64String(model.OverrideToken), LinkVerificationOverride), 0)) > Time.UtcNow())
            {
                // Recorded with ScanResult.None because no scan runs on the override path.
                ReplicateLinkVisit(url, ScanResult.None);

                return Redirect(url.OriginalUrl.AbsoluteUri);
            }

            // An expired token sends the user back to the GET action, which runs the full check
            // again and can issue a new token.
            return RedirectToAction("ValidateLink", "Link", new { id });
        }

        [HttpGet]
        public async Task<ActionResult> ValidateLink([FromUri] string id, CancellationToken cancellationToken)
        {
            using (TraceOperation operation = _Trace.StartOperation("Validating link"))
            {
                if (string.IsNullOrEmpty(id))
                {
                    _Trace.Verbose("Link id is not valid. Aborting.");

                    return View("UrlSafeguardValidationResult", new UrlSafeguardValidationModel(UrlSafeguardValidationResultType.NoLinkId, null, null));
                }

                SafeguardUrl url = GetSafeguardUrlOrNull(id);

                if (url == null)
                {
                    _Trace.Verbose("Link id is invalid. Aborting.");

                    return View("UrlSafeguardValidationResult", new UrlSafeguardValidationModel(UrlSafeguardValidationResultType.InvalidLinkId, null, null));
                }

                _Trace.Verbose("Link target is {0}. Embedded: {1}. Link tracking enabled: {2}.", url.OriginalUrl.AbsoluteUri, url.IsEmbedded, url.IsLinkTrackingEnabled);

                string domain = url.OriginalUrl.Host;

                if (domain.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                {
                    domain = domain.Substring(4);
                }

                // Checked before the whitelist, so an overlong link is refused even when its
                // domain is whitelisted.
                if (url.IsUrlTooLong)
                {
                    _Trace.Verbose("Link is too long. Aborting.");
                    if (url.IsEmbedded)
                    {
                        return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                    }

                    return View("UrlSafeguardValidationResult", new UrlSafeguardValidationModel(UrlSafeguardValidationResultType.LinkTooLong, null, domain));
                }

                // Because this comes before the IsEnabled check, a deactivated link to a
                // whitelisted domain is still redirected.
                if (await _UrlSafeguardWhitelistService.Value.IsDomainWhitelistedAsync(url.OriginalUrl.Host))
                {
                    _Trace.Verbose("Link is whitelisted. Redirecting to target URL.");
                    ReplicateLinkVisit(url, ScanResult.None);

                    return Redirect(url.OriginalUrl.AbsoluteUri);
                }

                if (!url.IsEnabled)
                {
                    _Trace.Verbose("Link is deactivated. Aborting.");
                    if (url.IsEmbedded)
                    {
                        return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                    }

                    return View("UrlSafeguardValidationResult", new UrlSafeguardValidationModel(UrlSafeguardValidationResultType.LinkDeactivated, null, domain));
                }

                ScanResult scanResult;

                try
                {
                    // The linked token is cancelled either by the timeout or by the client
                    // aborting the request. The catch filters below use this to tell the two cases
                    // apart.
                    using (CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource(UrlScannerTimeout))
                    using (CancellationTokenSource linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token, cancellationToken))
                    {
                        _Trace.Verbose("Checking link for malware.");
                        scanResult = await _UrlScanners.Value.ScanUrlAsync(url.OriginalUrl, Request.Headers, linkedCancellationTokenSource.Token);
                        _Trace.Verbose("Scan result: {0}.", scanResult);

                        // Only these two results end the request here. Any other result, such as
                        // MalwareDetected, falls through to replication and the final decision.
                        switch (scanResult)
                        {
                            case ScanResult.TooManyRedirects:
                                return ReturnTestFailureResult(url, ScanResult.TooManyRedirects);

                            case ScanResult.ExceptionOccurred:
                                _Trace.Warning(1238, "A link (domain {0}) could not be checked for malware. The connection to the site failed.", url.OriginalUrl.Host);
                                return ReturnTestFailureResult(url, ScanResult.ExceptionOccurred);
                        }
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    //Timeout
                    _Trace.Verbose("Timeout occured. Failed to check the link within a reasonable time.");
                    // Reached only when the timeout fired. If the client cancelled, the filter is
                    // false and the exception falls to the general catch, which reports
                    // ExceptionOccurred.
                    return ReturnTestFailureResult(url, ScanResult.Timeout);
                }
                catch (Exception e)
                {
                    _Trace.ExceptionAsWarning(1238, e, "A link (domain {0}) could not be checked for malware. Error: {1}", url.OriginalUrl.Host, e.Message);
                    return ReturnTestFailureResult(url, ScanResult.ExceptionOccurred);
                }

                // ReplicateLinkVisit records the visit only for some scan results, so calling it
                // for every result that reaches this line is harmless.
                ReplicateLinkVisit(url, scanResult);

                if (scanResult == ScanResult.MalwareDetected)
                {
                    if (url.IsEmbedded)
                    {
                        _Trace.Verbose("URL is malicious and embedded. Returning Http status forbidden.");
                        return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                    }

                    _Trace.Verbose("URL is malicious. Returning error view.");
                    return View("UrlSafeguardValidationResult", new UrlSafeguardValidationModel(UrlSafeguardValidationResultType.UrlIsMalicious, null, null));
                }

                _Trace.Verbose("URL is not malicious. Redirecting to target.");
                return Redirect(url.OriginalUrl.AbsoluteUri);
            }

        }

        /// <summary>
        /// Returns null instead of throwing, so the GET action can show the InvalidLinkId view. Any
        /// exception from trimming, decoding or constructing the SafeguardUrl leads to that
        /// outcome.
        /// </summary>
        private SafeguardUrl GetSafeguardUrlOrNull(string id)
        {
            try
            {
                byte[] result = null;
                int i = 0;

                while (result == null)
                {
                    // Decodes the whole id first, then drops one trailing character per pass until
                    // UrlTokenDecode returns bytes. For example, an id with one stray character
                    // appended decodes on the second pass.
                    result = HttpServerUtility.UrlTokenDecode(id.Substring(0, id.Length - i));
                    i++;
                }

                return new SafeguardUrl(result, _SecureDataService.Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private ActionResult ReturnTestFailureResult(SafeguardUrl url, ScanResult scanResult)
        {
            // Embedded links get 504 for every kind of failure, so the result type and override
            // token are not produced for them.
            if (url.IsEmbedded)
            {
                return new HttpStatusCodeResult(HttpStatusCode.GatewayTimeout);
            }

            // ReSharper disable once HeuristicUnreachableCode. This is for the case null is returned.
            string organizationalDomain = _PublicSuffixList.Value.GetOrganizationalDomainOrNull(url.OriginalUrl.Host, true) ?? url.OriginalUrl.Host;

            // TooManyRedirects and Timeout map to their own result types. Anything else, in
            // practice ExceptionOccurred, is shown as ValidationServicesUnavailable. Each of these
            // views carries a fresh override token.
            return View("UrlSafeguardValidationResult",
                new UrlSafeguardValidationModel(scanResult == ScanResult.TooManyRedirects ? UrlSafeguardValidationResultType.TooManyRedirects :
                        scanResult == ScanResult.Timeout ? UrlSafeguardValidationResultType.Timeout :
                        UrlSafeguardValidationResultType.ValidationServicesUnavailable,
                    CreateOverrideToken(),
                    organizationalDomain));
        }

        private void ReplicateLinkVisit(SafeguardUrl url, ScanResult scanResult)
        {
            // A visit is recorded only when tracking is enabled and the result is MalwareDetected,
            // None or ConnectionFailed. None covers the whitelisted and override paths. Timeouts
            // and other failures are never recorded.
            if (!url.IsLinkTrackingEnabled || (scanResult != ScanResult.MalwareDetected && scanResult != ScanResult.None && scanResult != ScanResult.ConnectionFailed))
            {
                return;
            }

            bool isMalicious = scanResult == ScanResult.MalwareDetected;

            ProtectedUrlVisitedReplicationArtifact replicationArtifact = new ProtectedUrlVisitedReplicationArtifact(
                url.OriginalUrl,
                url.Recipient,
                isMalicious,
                Time.NowWithOffset(),
                System.Net.IPAddress.Parse(Request.UserHostAddress),
                url.IsEmbedded);

            _ReplicationService.Value.Replicate(replicationArtifact);
        }

        /// <summary>
        /// Produces base64 of the MachineKey-protected tick count of the current UTC time plus one
        /// hour. The POST action compares that value with Time.UtcNow to decide whether the token
        /// is still valid.
        /// </summary>
        public static string CreateOverrideToken()
        {
            DateTime until = Time.UtcNow();
            until = until.AddHours(1);
            return Convert.ToBase64String(System.Web.Security.MachineKey.Protect(BitConverter.GetBytes(until.Ticks), LinkVerificationOverride));
        }

        #region Fields

        private readonly Lazy<ISecureDataService> _SecureDataService;
        private readonly Lazy<IReplicationService> _ReplicationService;
        private readonly Lazy<IUrlScannerService> _UrlScanners;
        private readonly Lazy<IUrlSafeguardWhitelistService> _UrlSafeguardWhitelistService;

        private readonly Lazy<Brarebex.EvdaDor.Net.IPublicSuffixList> _PublicSuffixList;
        #endregion
    }
}
