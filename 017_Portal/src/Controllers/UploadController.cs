/*
 * Accepts chunked multipart file uploads for the web portal and the Outlook add-in, and turns a
 * completed upload into a stored, scanned and content-filtered file with a download link. It also
 * serves per-address filter settings and a fresh upload token. ValidateRequest classifies each
 * request first: a matching SharedSecret header means the add-in, a wrong one fails, and no header
 * means a plain portal upload. File streams the body through
 * AppDataMultipartFormDataStreamProvider, which stores the chunk and reports whether the upload is
 * complete; an unfinished upload gets back a token for the next chunk, and a finished one goes
 * through ProcessUploadedFileAsync. That method runs the antivirus scan, MIME detection and
 * content filtering in that order, then ProcessStandardAttachmentAsync decides quarantine and
 * auto-approval, marks the file ready and may replicate it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.Routing;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.Net;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Text;

using Portal.Code;
using Portal.Properties;

using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Portal.Controllers
{
    using Resources = Portal.Properties.Resources;

    public class UploadController : ApiController
    {
        /// <summary>
        /// Result of ValidateRequest. None means no SharedSecret header was sent. Outlook means the
        /// header matched the configured secret. Fail means the header was present but did not
        /// match, or no secret is configured.
        /// </summary>
        private enum RequestSource
        {
            None,
            Outlook,
            Fail
        }

        /// <summary>
        /// Shared by all controller instances. It is created in the static constructor and is also
        /// the lock object in RegisterTracing, so it must exist before any instance constructor
        /// runs.
        /// </summary>
        private static readonly Trace _Trace;
        /// <summary>
        /// Reader options for opening ZIP uploads in ValidateContentAsync. The static constructor
        /// sets their default archive encoding, which is used when the ZIP's entries are read.
        /// </summary>
        private static readonly ReaderOptions DefaultReaderOptionsWithEncoding;
        /// <summary>
        /// Static guard so the trace category is registered once for all controller instances, not
        /// once per constructed controller.
        /// </summary>
        private static bool _IsTraceRegistered;

        /// <summary>
        /// Each dependency is a Lazy, so a request resolves only the services its path actually
        /// reaches. For example, a request rejected by the shared-secret check never creates the
        /// scanner or the storage service.
        /// </summary>
        private readonly Lazy<IAntivirusScanner> _AntivirusScanner;
        private readonly Lazy<IContentFilterService> _ContentFilteringService;
        private readonly Lazy<IContentFilterConfigurationService> _ContentFilterConfigurationService;
        private readonly Lazy<ILicenseService> _LicenceService;
        private readonly Lazy<IReplicationService> _ReplicationService;
        private readonly Lazy<IBasicWebPortalConfigurationService> _WebPortalConfigurationService;
        private readonly Lazy<IOwnedDomainsService> _OwnedDomains;
        private readonly Lazy<IStorageService> _StorageService;
        private readonly Lazy<IFileSystemService> _FileSystem;
        private readonly Lazy<ISecureDataService> _SecureDataService;
        private readonly Lazy<IThemeService> _ThemeService;
        private readonly Lazy<ILargeFileScanningService> _LargeFileScanningService;

        /// <summary>
        /// Large file transfer counts as active only when the licence feature has persistent
        /// licensed status and the portal configuration also enables it. File uses this to decide
        /// whether plain portal uploads are capped in size.
        /// </summary>
        private bool UseLargeFileTransfer =>
            _LicenceService.Value.LargeFileTransfer.Status == FeatureStatus.LicensedOnPersistentBasis &&
            _WebPortalConfigurationService.Value.IsLargeFileTransferEnabled;

        public UploadController(
            [NotNull] Lazy<IBasicWebPortalConfigurationService> webPortalConfigurationService,
            [NotNull] Lazy<ILicenseService> licenceService,
            [NotNull] IDiagnosticsService diagnosticsService,
            [NotNull] Lazy<IAntivirusScanner> antivirusScanner,
            [NotNull] Lazy<IReplicationService> replicationService,
            [NotNull] Lazy<IContentFilterService> contentFilteringService,
            [NotNull] Lazy<IOwnedDomainsService> ownedDomains,
            [NotNull] Lazy<IStorageService> storageService,
            [NotNull] Lazy<IFileSystemService> fileSystem,
            [NotNull] Lazy<ISecureDataService> secureDataService,
            [NotNull] Lazy<IThemeService> themeService,
            [NotNull] Lazy<IContentFilterConfigurationService> contentFilterConfigurationService,
            [NotNull] Lazy<ILargeFileScanningService> largeFileScanningService
        )
        {
            // diagnosticsService is used only to register tracing and is not stored, so it is
            // checked apart from the field assignments below.
            if (diagnosticsService == null)
                throw new ArgumentNullException(nameof(diagnosticsService));

            _WebPortalConfigurationService = webPortalConfigurationService ?? throw new ArgumentNullException(nameof(webPortalConfigurationService));
            _LicenceService = licenceService ?? throw new ArgumentNullException(nameof(licenceService));
            _AntivirusScanner = antivirusScanner ?? throw new ArgumentNullException(nameof(antivirusScanner));
            _ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));
            _ContentFilteringService = contentFilteringService ?? throw new ArgumentNullException(nameof(contentFilteringService));
            _OwnedDomains = ownedDomains ?? throw new ArgumentNullException(nameof(ownedDomains));
            _StorageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
            _FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
            _ThemeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _ContentFilterConfigurationService = contentFilterConfigurationService ?? throw new ArgumentNullException(nameof(contentFilterConfigurationService));
            _LargeFileScanningService = largeFileScanningService ?? throw new ArgumentNullException(nameof(largeFileScanningService));

            // Runs on every construction. After the first registration the static flag makes this
            // return at once.
            RegisterTracing(diagnosticsService);
        }

        private static void RegisterTracing(IDiagnosticsService diagnosticsService)
        {
            // Double-checked guard. The unlocked check skips the lock on the common path, and the
            // second check inside the lock stops two concurrent first constructions from both
            // registering the category.
            if (_IsTraceRegistered)
            {
                return;
            }

            lock (_Trace)
            {
                if (_IsTraceRegistered)
                {
                    return;
                }

                _IsTraceRegistered = true;
                diagnosticsService.RegisterTraceCategory("File upload", _Trace);
            }
        }

        /// <summary>
        /// Returns the content filter settings for one address to the Outlook add-in. Any failure,
        /// including a bad id, becomes a 500 response carrying the exception message.
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> Settings(string id)
        {
            try
            {
                // An empty id throws here and is caught below, so the caller sees a 500
                // ErrorResponse rather than a 400.
                if (id.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(id));
                }

                // Both None and Fail get 401, so only requests carrying the correct shared secret
                // reach the lookups.
                if (ValidateRequest() != RequestSource.Outlook)
                {
                    return Unauthorized();
                }

                // An unparseable id throws and is also turned into a 500 by the catch below.
                var address = EmailAddress.Parse(id);
                var isLocalAddress = IsLocalAddress(address);

                // An address in an owned domain is looked up as a sender and any other address as
                // a recipient. So an internal user gets the sender rules, and an external partner
                // gets the rules applied to mail sent to them.
                var contentFilterSet = isLocalAddress
                    ? await _ContentFilterConfigurationService.Value
                            .GetConfigurationForSenderAsync(address)
                    : await _ContentFilterConfigurationService.Value
                            .GetConfigurationForRecipientAsync(address);

                // The list is built once so the two OfType passes below filter the same results
                // without running the lookup again. Actions of any other element type appear in
                // neither list.
                var contentFilterActions = (await _ContentFilterConfigurationService.Value.GetContentFilterActionsAsync(contentFilterSet)).ToList();
                var smtpContentFilterActions = contentFilterActions.OfType<SmtpContentFilterActionConfigurationElement>()
                    .Select(x => x.Convert()).ToList();
                var webPortalContentFilterActions = contentFilterActions.OfType<WebPortalContentFilterActionConfigurationElement>()
                    .Select(x => x.Convert()).ToList();

                // Local users also receive the owned-domain list and the portal theme fonts and
                // colours. Partners receive only the filter set and its two action lists.
                if (isLocalAddress)
                {
                    var theme = _ThemeService.Value.Theme;
                    return Ok(new UserSettings
                    {
                        ContentFilterSet = contentFilterSet.Convert(),
                        SmtpContentFilterActions = smtpContentFilterActions,
                        WebPortalContentFilterActions = webPortalContentFilterActions,
                        OwnedDomains = _OwnedDomains.Value.GetOwnedDomains(),
                        Theme = new ThemeConfiguration(
                            theme.FontFamily,
                            theme.FontSize,
                            theme.TextColor,
                            theme.SpotColor,
                            theme.BorderColor,
                            theme.ContentBackgroundColor,
                            theme.LogoBackgroundColor)
                    });
                }

                return Ok(new PartnerSettings
                {
                    ContentFilterSet = contentFilterSet.Convert(),
                    SmtpContentFilterActions = smtpContentFilterActions,
                    WebPortalContentFilterActions = webPortalContentFilterActions
                });
            }
            catch (Exception ex)
            {
                // Every exception, including the argument and parse errors above, maps to a 500
                // with the exception's message as the body.
                return new NegotiatedContentResult<ErrorResponse>(HttpStatusCode.InternalServerError, new ErrorResponse(ex.Message), this);
            }
        }

        /// <summary>
        /// Decides whether Settings treats the address as a sender or as a recipient.
        /// </summary>
        private bool IsLocalAddress(EmailAddress address)
        {
            return _OwnedDomains.Value.Contains(address);
        }

        /// <summary>
        /// Creates a new storage file id and returns it wrapped in the provider's empty internal
        /// state, Base64-encoded. This is the same form as the correlationToken returned for
        /// unfinished uploads, because both come from the provider's internal state.
        /// </summary>
        [HttpGet]
        public async Task<CorrelationToken> CorrelationToken()
        {
            try
            {
                var fileId = await _StorageService.Value.CreateFileIdAsync();

                return new CorrelationToken(Convert.ToBase64String(AppDataMultipartFormDataStreamProvider.GetEmptyInternalState(fileId, _SecureDataService.Value)));
            }
            catch (Exception ex)
            {
                // The real error goes only to the trace. The client receives a generic localized
                // message inside a 500 response.
                _Trace.ExceptionAsWarning(8832, ex, "An attempt to upload a file has failed. Please review the error and resolve the issue. Error: {0}", ex.Message);
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.InternalServerError, new ErrorResponse(Resources.UploadController_File_InternalError)));
            }
        }

        /// <summary>
        /// Requires the Read claim on LargeFiles. The catch sees only exceptions thrown while the
        /// call starts; a fault in the returned task reaches the caller without passing through it.
        /// </summary>
        [HttpGet]
        [ClaimsAuthorize(ClaimType.Read, ClaimResource.LargeFiles)]
        public Task<IEnumerable<LargeFileInfo>> EnumerateFiles()
        {
            try
            {
                return _StorageService.Value.EnumerateFilesAsync();
            }
            catch (Exception ex)
            {
                _Trace.ExceptionAsWarning(7789, ex, "Another Web Portal tried to enumerate the local files. This process failed unexpectedly. Error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Handles one chunk of a multipart upload. In order it checks for multipart content, then
        /// storage availability, then the request source. It answers with a partial result for an
        /// unfinished upload or the final file result once the upload completes.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> File(CancellationToken cancellationToken)
        {
            using (_Trace.StartOperation("Processing file upload"))
            {
                try
                {
                    // The culture comes from the first Accept-Language value, or en-us when the
                    // header is absent. It is scoped over the whole request so the localized
                    // Resources messages in the responses follow the client. For example, "de-DE,
                    // en;q=0.5" yields de-DE.
                    var cultureString = Request.Headers.AcceptLanguage?.FirstOrDefault()?.Value ?? "en-us";
                    using (new LanguageScope(cultureString, cultureString))
                    {
                        // A non-multipart body is rejected before any storage or authentication
                        // work is done.
                        if (!Request.Content.IsMimeMultipartContent())
                        {
                            _Trace.Verbose("Upload type is not Multipart mime");
                            return new HttpResponseMessage(HttpStatusCode.BadRequest);
                        }

                        if (!await _StorageService.Value.IsServiceAvailable())
                        {
                            _Trace.Verbose("Storage service is not available.");
                            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
                        }

                        // Computed once here. The value drives the provider setup, the size cap
                        // and the quarantine overrides further down.
                        var source = ValidateRequest();

                        if (source == RequestSource.Fail)
                        {
                            _Trace.Verbose("Client is not authenticated.");
                            return new HttpResponseMessage(HttpStatusCode.Unauthorized);
                        }

                        // Under Mono MapPath needs HttpContext.Current, which Web API actions do not have.
                        var tempFolder = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "App_Data", "LargeFilesScratchPad");
                        // The scratch folder is created if missing. The provider writes chunks
                        // beneath it, and ProcessUploadedFileAsync later deletes the uploaded
                        // file's parent directory.
                        _FileSystem.Value.EnsureDirectory(tempFolder);

                        AppDataMultipartFormDataStreamProvider provider;
                        if (source == RequestSource.Outlook)
                        {
                            // An add-in upload must name a sender. A missing header, or a first
                            // value that does not parse, yields 400 before the body is read.
                            if (!Request.Headers.TryGetValues("Sender", out var senderHeaders) || !EmailAddress.TryParse(senderHeaders.FirstOrDefault(), out var sender, false))
                            {
                                return Json(new { error = "Missing or invalid 'Sender' header" }, HttpStatusCode.BadRequest);
                            }

                            IContentFilterSet contentFilterSet;
                            // Filtering is switched off when any DisableContentFiltering value
                            // parses as true under bool.TryParse. For example, "True" or "true"
                            // disables it, while "yes" or "1" do not.
                            if (Request.Headers.TryGetValues("DisableContentFiltering", out var disableContentFiltering) &&
                                disableContentFiltering.Any(x => bool.TryParse(x, out var b) & b))
                            {
                                contentFilterSet = MergedContentFilterSet.Empty;
                            }
                            else
                            {
                                // The set is resolved once from the sender with no recipient. The
                                // lambda below returns this same set for whatever sender and
                                // recipient the provider passes.
                                contentFilterSet = await _ContentFilteringService.Value.GetConfigurationForAsync(sender, null);
                            }

                            provider = new AppDataMultipartFormDataStreamProvider(_StorageService.Value,
                                                                                  (s, r) => contentFilterSet,
                                                                                  false,
                                                                                  tempFolder,
                                                                                  _SecureDataService);
                        }
                        else
                        {
                            // For portal uploads the set is looked up on each call, using the
                            // sender and recipient the provider passes to the delegate.
                            provider = new AppDataMultipartFormDataStreamProvider(_StorageService.Value,
                                                                                  (sender, recipient) => _ContentFilteringService.Value.GetConfigurationFor(sender, recipient),
                                                                                  true,
                                                                                  tempFolder,
                                                                                  _SecureDataService);
                        }

                        var httpContent = Request.Content;
                        foreach (var header in Request.Content.Headers)
                        {
                            httpContent.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }

                        _Trace.Verbose("Reading content.");
                        // The provider writes the chunk to storage and fills CorrelationToken,
                        // LocalFilePath, completion state and the add-in options used below.
                        // The provider reads the anti-forgery cookie from HttpContext.Current, which Mono does not carry across the awaits above.
                        HttpContext.Current = HttpContext.Current ?? ((HttpContextBase)Request.Properties["MS_HttpContext"]).ApplicationInstance.Context;
                        await httpContent.ReadAsMultipartAsync(provider);

                        // From here on, every step relies on the provider's properties filled by
                        // the read above.
                        _Trace.Verbose("FolderId is {0}", provider.CorrelationToken);

                        // Only plain portal uploads are capped, and only while large file transfer
                        // is inactive; add-in uploads skip this check. If the stored metadata size
                        // exceeds 11534336 bytes, the stored data is removed before the 413 is
                        // returned. For example, a size of 12,000,000 is rejected.
                        if (source == RequestSource.None)
                        {
                            if (!UseLargeFileTransfer)
                            {
                                var folderMetaData = await _StorageService.Value.GetMetaDataAsync(provider.CorrelationToken, true);
                                if (folderMetaData.Size > 11534336)
                                {
                                    await RemoveFileFromStorageAsync(provider.CorrelationToken);
                                    return new HttpResponseMessage(HttpStatusCode.RequestEntityTooLarge);
                                }
                            }
                        }

                        // The FileInfo supplies the name and length reported back to the client.
                        var localFileName = provider.LocalFilePath;
                        var fileInfo = new FileInfo(localFileName);

                        // The scratch file stays in place here. Only ProcessUploadedFileAsync
                        // deletes its directory, once the upload is complete.
                        if (!provider.IsUploadComplete)
                        {
                            _Trace.Verbose("Upload is not complete. Returning partial result.");
                            return CreateResponseForUnfinishedUpload(fileInfo, provider);
                        }

                        _Trace.Verbose("Upload is complete. Processing file.");
                        return await ProcessUploadedFileAsync(localFileName, provider, source, fileInfo, cancellationToken);
                    }
                }
                catch (IOException ioe)
                {
                    // I/O failures are traced only at verbose level, while other failures are
                    // traced as warnings with an event id. Both return 500 in the same files-array
                    // shape the client receives on success.
                    _Trace.ExceptionAsVerbose(ioe, "An attempt to upload a file has failed. Please review the error and resolve the issue. Error: {0}", ioe.Message);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { files = new[] { new { error = Resources.UploadController_File_IOError } } });
                }
                catch (Exception ex)
                {
                    _Trace.ExceptionAsWarning(8833, ex, "An attempt to upload a file has failed. Please review the error and resolve the issue. Error: {0}", ex.Message);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, new { files = new[] { new { error = Resources.UploadController_File_InternalError } } });
                }
            }
        }

        /// <summary>
        /// Partial result for a chunk. The token is the provider's current internal state, and the
        /// size is the local file's length at this point.
        /// </summary>
        private HttpResponseMessage CreateResponseForUnfinishedUpload(FileInfo fileInfo, AppDataMultipartFormDataStreamProvider provider)
        {
            return Request.CreateResponse(
                HttpStatusCode.OK,
                new
                {
                    files = new[]
                    {
                        new
                        {
                            name = fileInfo.Name,
                            size = fileInfo.Length,
                            correlationToken = Convert.ToBase64String(provider.InternalState)
                        }
                    }
                });
        }

        /// <summary>
        /// Runs the checks in a fixed order: scan, MIME detection, content filter, then finalising.
        /// Every exit, early or not, ends with the scratch directory being deleted in the finally
        /// block.
        /// </summary>
        private async Task<HttpResponseMessage> ProcessUploadedFileAsync(
            string localFileName,
            AppDataMultipartFormDataStreamProvider provider,
            RequestSource source,
            FileInfo fileInfo,
            CancellationToken cancellationToken)
        {
            try
            {
                var malwareScanResult = await PerformAntivirusScan(localFileName);
                // A non-default FailureReason means the scan could not run, so the stored file is
                // removed and 403 returned. When scanning is switched off, PerformAntivirusScan
                // returns a default result whose FailureReason is default, so the upload continues
                // unscanned.
                if (malwareScanResult.FailureReason != default)
                {
                    _Trace.Verbose("The malware scan failed for {0}. Failure: {1} - {2}.", localFileName, malwareScanResult.FailureReason, malwareScanResult.FailureMessage);
                    await RemoveFileFromStorageAsync(provider.CorrelationToken);
                    return Json(new { error = Resources.UploadController_File_MalwareScanImpossible }, HttpStatusCode.Forbidden);
                }

                // PerformAntivirusScan has already deleted the local file. This removes the stored
                // copy and answers 403.
                if (malwareScanResult.MalwareFound != null && malwareScanResult.MalwareFound.Value)
                {
                    await _StorageService.Value.RemoveFilesAsync(new[] { provider.CorrelationToken }, CancellationToken.None);
                    return Json(new { error = Resources.UploadController_File_MalwareDetected }, HttpStatusCode.Forbidden);
                }

                // The type is detected from the file's bytes, not from its name or the client's
                // content type.
                string mimeType = GetMimeType(localFileName);

                // The filter set is the one the provider got from the delegate chosen in File.
                var result = await ValidateContentAsync(provider.OriginalFilename, mimeType, new FileInfo(localFileName), provider.ContentFilterSet,
                    cancellationToken);

                // A null action and NoChange both let the upload through. The action is still
                // passed on as the policy for quarantine decisions.
                if (result != null && result.ActionType != WebPortalContentFilterActionType.NoChange)
                {
                    _Trace.Verbose("File is forbidden by content filter action {0}", result.Name);
                    return Json(new { error = Resources.UploadController_FileNotAllowed }, HttpStatusCode.Forbidden);
                }

                var localFileInfo = new FileInfo(localFileName);

                var msg = await ProcessStandardAttachmentAsync(provider, result, source, localFileInfo, mimeType, fileInfo, malwareScanResult);

                return Json(msg);
            }
            finally
            {
                try
                {
                    // Deletes the scratch file's whole parent directory recursively, whether the
                    // upload succeeded or failed. A failure here is only traced, so a cleanup
                    // error never replaces the response already chosen.
                    Directory.Delete(Path.GetDirectoryName(localFileName), true);
                }
                catch (Exception ex)
                {
                    _Trace.ExceptionAsWarning(2111, ex, "Unable to remove the temporary directory {0}. This warning has no impact on functionality. However, if this warning occurs often, your disk may fill up. Error: {0}",
                        ex.Message);
                }
            }
        }

        private async Task RemoveFileFromStorageAsync(string correlationToken)
        {
            await _StorageService.Value.RemoveFilesAsync(new[] { correlationToken }, CancellationToken.None);
        }

        /// <summary>
        /// Turns the filter result and any add-in options into quarantine, notification and
        /// auto-approval settings. It then marks the file ready, may replicate it, and builds the
        /// final response.
        /// </summary>
        private async Task<JsonResponseData> ProcessStandardAttachmentAsync(
            AppDataMultipartFormDataStreamProvider provider,
            ContentFilterAction policy,
            RequestSource source,
            FileInfo info,
            string mimeType,
            FileInfo fileInfo,
            MalwareScanResult? malwareScanResult)
        {
            using (_Trace.StartOperation("Processing content filtering and CDR"))
            {
                // True only when a policy exists and either keeps the attachment on the portal or
                // sets its retention to KeepOnWebPortal.
                var keepOnWebPortal = policy != null && (policy.KeepAttachmentOnWebPortal || policy.OriginalDocumentRetention == DocumentRetentionType.KeepOnWebPortal);

                var isAddInUpload = source == RequestSource.Outlook;
                // Only add-in uploads can override the policy with options read by the provider.
                // For portal uploads these are null, so the policy alone decides.
                var requestedQuarantineFile = isAddInUpload ? provider.QuarantineFile : null;
                var requestedAdministrativeNotification = isAddInUpload ? provider.SendAdministrativeNotification : null;
                var requestedAutoApproveAfter = isAddInUpload ? provider.AutoApproveAfter : null;

                // With no add-in override: no policy quarantines the file; a policy that keeps it
                // on the portal and requires approval quarantines it; any other policy does not.
                // An add-in QuarantineFile value wins over all of these.
                var quarantineFile = requestedQuarantineFile ?? (policy == null || keepOnWebPortal && policy.RequireAdministrativeApproval);
                // A notification is never sent for a file that is not quarantined. Otherwise the
                // same precedence applies: the add-in value first, then the policy.
                var sendClientNotification = quarantineFile && (requestedAdministrativeNotification ?? (policy == null || keepOnWebPortal && policy.SendAdministrativeNotification));

                // Only quarantined files get an approval time: the add-in interval first, then the
                // policy threshold, else none. For example, a two-hour threshold with no add-in
                // value gives now plus two hours.
                var autoApproveAfter = !quarantineFile ?
                    null
                    : requestedAutoApproveAfter != null ?
                        Time.Now() + requestedAutoApproveAfter
                        : policy?.AutoApproveThreshold != null ?
                            Time.Now() + policy.AutoApproveThreshold
                            : null;

                if (autoApproveAfter != null)
                {
                    _Trace.Verbose("Scheduling malware scan for auto approval at {0}", autoApproveAfter);
                    // The scan is scheduled with the file's encryption key, so it can run without
                    // the client once the approval time is reached.
                    await _LargeFileScanningService.Value.ScheduleScanAsync(provider.CorrelationToken, autoApproveAfter.Value, provider.EncryptionKey, true);
                }

                // A password is required when the add-in asked for one, or when the policy is an
                // SMTP action that requires it.
                var attachmentPasswordRequired = provider.IsAttachmentPasswordRequired.GetValueOrDefault(false) ||
                                                 policy is SmtpContentFilterAction smtpContentFilterAction &&
                                                 smtpContentFilterAction.IsAttachmentPasswordRequired;

                // True for portal uploads. It is stored with the file, gates replication below and
                // is passed to the download URL builder.
                var sendDownloadLinkOnly = source != RequestSource.Outlook;
                _Trace.Verbose("Marking file as ready");
                // The ready state records the final quarantine flag, the local file length and the
                // detected MIME type. This happens before any replication.
                await _StorageService.Value.MarkFileAsReadyAsync(provider.CorrelationToken, quarantineFile, sendDownloadLinkOnly, info.Length, mimeType);

                if (!sendDownloadLinkOnly)
                {
                    // Only add-in uploads are replicated, and only when large file transfer or
                    // AvoidAttachmentsInPdfMail is enabled.
                    if (_WebPortalConfigurationService.Value.IsLargeFileTransferEnabled || _WebPortalConfigurationService.Value.AvoidAttachmentsInPdfMail)
                    {
                        _Trace.Verbose("Replicating new file information");

                        // The key is replicated only for quarantined files, and only when the
                        // configuration stores keys for them; otherwise null is sent.
                        byte[] encryptionKey = quarantineFile && _WebPortalConfigurationService.Value.StoreEncryptionKeysForQuarantinedFiles
                            ? provider.EncryptionKey
                            : null;

                        _ReplicationService.Value.Replicate(
                            new AnnounceNewFileReplicationArtefact(
                                 id: provider.CorrelationToken,
                                 fileName: provider.OriginalFilename,
                                 size: fileInfo.Length,
                                 isInQuarantine: quarantineFile,
                                 sendClientNotification: sendClientNotification,
                                 autoApproveAt: autoApproveAfter,
                                 mimeType: mimeType,
                                 encryptionKey: encryptionKey,
                                 malwareScanFinished: malwareScanResult.HasValue));
                    }
                }

                // The final token is an EncryptedFileId encrypted by the secure data service. This
                // differs from the provider internal state used in partial responses.
                return new JsonResponseData
                {
                    name = fileInfo.Name,
                    size = fileInfo.Length,
                    correlationToken = Convert.ToBase64String(
                        new EncryptedFileId(provider.CorrelationToken, provider.EncryptionKey, null, false).Encrypt(_SecureDataService.Value)),
                    url = LargeFile.CreateDownloadUrl(provider.CorrelationToken, provider.EncryptionKey, null, _SecureDataService.Value,
                        _WebPortalConfigurationService.Value, source != RequestSource.Outlook, attachmentPasswordRequired)
                        .AbsoluteUri
                };
            }
        }

        /// <summary>
        /// Opens the file read-only and disposes the stream before returning. Detection works from
        /// content only.
        /// </summary>
        private static string GetMimeType(string fileToScan)
        {
            string mimeType;
            using (var fileStream = System.IO.File.OpenRead(fileToScan))
            {
                mimeType = MimeDetection.DetectMimeType(fileStream);
            }

            return mimeType;
        }

        /// <summary>
        /// Returns the action the filter set prescribes for the file. A null set always yields
        /// NoChange, so nothing is blocked.
        /// </summary>
        private static async Task<WebPortalContentFilterAction> ValidateContentAsync(
            string originalFilename,
            string mimeType,
            FileInfo tempFile,
            [CanBeNull] IContentFilterSet contentFilterSet,
            CancellationToken cancellationToken)
        {
            if (contentFilterSet == null)
            {
                return new WebPortalContentFilterAction { ActionType = WebPortalContentFilterActionType.NoChange };
            }

            // For gzip, the filter reads the decompressed stream but is given the compressed file
            // length. Any exception, including one thrown while the filter reads, is handled as a
            // corrupt archive.
            if (MediaTypes.IsOfMediaType(mimeType, "application/gzip"))
            {
                try
                {
                    using (var archive = new System.IO.Compression.GZipStream(tempFile.OpenRead(), System.IO.Compression.CompressionMode.Decompress))
                    {
                        return contentFilterSet.GetWebPortalContentFilterAction(originalFilename, tempFile.Length, archive);
                    }
                }
                catch (Exception ex)
                {
                    _Trace.ExceptionAsVerbose(ex, $"GZIP archive '{originalFilename}' is corrupted");
                    return InvalidType();
                }
            }

            // The ZIP is opened with the shared reader options. This is the only branch that
            // passes the cancellation token to the filter.
            if (MediaTypes.IsOfMediaType(mimeType, "application/zip"))
            {
                try
                {
                    using (var tempStream = tempFile.OpenRead())
                    using (var archive = ZipArchive.Open(tempStream, DefaultReaderOptionsWithEncoding))
                    {
                        return contentFilterSet.GetWebPortalContentFilterAction(originalFilename, tempFile.Length, archive, cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    _Trace.ExceptionAsVerbose(ex, $"ZIP archive '{originalFilename}' is corrupted");
                    return InvalidType();
                }
            }

            // For any other file, each type in the filter is matched against the detected MIME
            // type through the predicate.
            return contentFilterSet.GetWebPortalContentFilterAction(originalFilename, s => MediaTypes.IsOfMediaType(s, mimeType), tempFile.Length, false);

            // Unreadable archives are judged as the type application/unprocessable+archive, so the
            // filter's rule for that type decides whether they pass.
            WebPortalContentFilterAction InvalidType()
            {
                return contentFilterSet.GetWebPortalContentFilterAction(originalFilename, s => MimeTypes.IsMimeType("application/unprocessable+archive", s), tempFile.Length, false);
            }
        }

        #region Helpers

        /// <summary>
        /// Wraps any payload as {files:[data]}, the same shape used by File's error responses and
        /// by partial-upload results.
        /// </summary>
        private HttpResponseMessage Json<T>(T data, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return Request.CreateResponse(statusCode, new { files = new[] { data } });
        }

        #endregion Helpers

        /// <summary>
        /// Lowercase public fields give the same JSON keys as the anonymous partial-upload
        /// response, plus url.
        /// </summary>
        private class JsonResponseData
        {
            public string name;
            public long size;
            public string correlationToken;
            public string url;
        }

        /// <summary>
        /// Scans only when large file transfer is enabled, the antivirus option is on and the
        /// service expiry date has not passed. A missing expiry date becomes DateTime.MinValue and
        /// so counts as expired. In every other case a default result is returned without scanning.
        /// </summary>
        private async Task<MalwareScanResult> PerformAntivirusScan(string localFileName)
        {
            if (!_WebPortalConfigurationService.Value.IsLargeFileTransferEnabled
                || !_WebPortalConfigurationService.Value.UseCyrenAntivirus
                || _LicenceService.Value.CyrenServicesExpireOn.GetValueOrDefault() < DateTime.Now)
            {
                return new MalwareScanResult();
            }

            try
            {
                var result = await _AntivirusScanner.Value.ClassifyFileAsync(localFileName, CancellationToken.None);

                if (result.MalwareFound != null && result.MalwareFound.Value)
                {
                    // The local copy is deleted as soon as malware is reported.
                    // ProcessUploadedFileAsync then removes the stored copy.
                    System.IO.File.Delete(localFileName);
                }

                return result;
            }
            catch (Exception ex)
            {
                _Trace.ExceptionAsWarning(3822, ex, "An attempt to scan the file {0} for malware failed. Error: {1}", localFileName, ex.Message);
                // Rethrown after tracing. The caller's finally still removes the scratch
                // directory, and File's catch turns the error into a 500.
                throw;
            }
        }

        /// <summary>
        /// Only the first SharedSecret value is compared, by ordinal string equality against the
        /// configured secret.
        /// </summary>
        private RequestSource ValidateRequest()
        {
            if (Request.Headers.TryGetValues("SharedSecret", out var sharedSecretHeader))
            {
                // An empty configured secret never matches, so any SharedSecret header sent to a
                // server without a secret yields Fail rather than Outlook.
                if (_WebPortalConfigurationService.Value.SharedSecret.IsNotNullOrEmpty() &&
                    _WebPortalConfigurationService.Value.SharedSecret == sharedSecretHeader.FirstOrDefault())
                {
                    return RequestSource.Outlook;
                }
                _Trace.Warning(3833, "An attempt was made to upload files to the Web Portal using the Outlook Add-In. However, the client submitted an invalid shared secret. Please check the configuration.");
                return RequestSource.Fail;
            }

            // With no header the request counts as a plain portal upload. File accepts it, while
            // Settings rejects it.
            return RequestSource.None;
        }

        /// <summary>
        /// Runs before any instance is created, so _Trace already exists when RegisterTracing locks
        /// on it.
        /// </summary>
        static UploadController()
        {
            _Trace = new Trace("Portal.Controllers.UploadController");
            DefaultReaderOptionsWithEncoding = new ReaderOptions { ArchiveEncoding = new ArchiveEncoding { Default = Encoding.GetEncoding(858) } };
        }
    }
}
