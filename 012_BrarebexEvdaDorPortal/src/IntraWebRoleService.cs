/*
 * Lets this portal role exchange stored large files with the other roles in the intra-web-role
 * configuration over HTTP(S). Every request carries a bearer token built from the current UTC
 * ticks and an HMAC of them, and AuthenticateWebRole checks incoming tokens the same way, so the
 * roles must share the secret behind ISecureDataService.GetHMAC. GetMissingFilesAsync lists what
 * other roles hold and this role lacks. GetMetaDataFromOtherRolesAsync and
 * GetFileFromOtherRolesAsync ask the roles in configuration order and use the first one that
 * answers 200 OK. The role list is read under ConfigurationLock and copied, so no lock is held
 * while requests are awaited.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Diagnostics;

using Newtonsoft.Json;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Reaches the roles of the intra-web-role configuration over HTTP(S): their StoredFiles list and File/ download
    /// route, authenticated with a bearer token (time stamp and HMAC under the shared master secret).
    /// </summary>
    public class IntraWebRoleService : IIntraWebRoleService
    {
        /// <summary>
        /// Tokens whose time stamp lies more than this before or after the checking role's clock
        /// are rejected.
        /// </summary>
        private static readonly TimeSpan TokenLifeTime = TimeSpan.FromMinutes(5);

        private readonly Lazy<ISecureDataService> _SecureDataService;
        /// <summary>
        /// One client is shared by all requests of this instance; requests carry their own
        /// Authorization header, so nothing per request is set on the client.
        /// </summary>
        private readonly HttpClient _Client = new HttpClient();

        public IntraWebRoleService(IConfigurationManager configurationManager, IDiagnosticsService diagnosticsService, Lazy<ISecureDataService> secureDataService)
        {
            _SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
            // A missing configuration section is created, so Configuration is never null and an
            // empty role list means a single role.
            Configuration = IntraWebRoleConfigurationSection.Open(configurationManager) ?? IntraWebRoleConfigurationSection.Create(configurationManager);
            Trace = new Trace("Brarebex.EvdaDor.Portal.IntraWebRole");
            diagnosticsService?.RegisterTraceCategory("Intra Web Role", Trace);
        }

        /// <summary>
        /// Guards every read of Configuration.Roles; subclasses that change the roles must take the
        /// same lock.
        /// </summary>
        protected object ConfigurationLock { get; } = new object();

        protected IntraWebRoleConfigurationSection Configuration { get; }

        protected Trace Trace { get; }

        public bool AreOtherRolesPresent
        {
            get
            {
                lock (ConfigurationLock)
                {
                    return Configuration.Roles.Count > 0;
                }
            }
        }

        /// <summary>
        /// The addresses are copied into a list inside the lock, so callers can iterate and await
        /// requests without holding it.
        /// </summary>
        private List<Uri> GetRoleAddresses()
        {
            lock (ConfigurationLock)
            {
                return Configuration.Roles.Cast<IntraWebRoleConfigurationRoleConfigurationElement>().Select(r => r.Address).ToList();
            }
        }

        /// <summary>
        /// The trailing slash is trimmed and one slash added, so an address ending in "/portal/" or
        /// "/portal" both give ".../portal/StoredFiles"; a role address with a query string would
        /// have the path appended after it.
        /// </summary>
        private static Uri Combine(Uri role, string relativePath) => new Uri(role.AbsoluteUri.TrimEnd('/') + "/" + relativePath);

        private HttpRequestMessage CreateRequest(HttpMethod method, Uri uri)
        {
            var request = new HttpRequestMessage(method, uri);
            // A fresh token per request, so a long loop over roles never sends an expired one.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CreateToken(DateTime.UtcNow));
            return request;
        }

        /// <summary>
        /// The token is "&lt;ticks&gt;.&lt;Base64 HMAC of the ticks as UTF-8&gt;", for example
        /// "6385...00.q3Jf...=". Base64 contains no '.', so the token always splits into exactly
        /// two parts.
        /// </summary>
        private string CreateToken(DateTime timestamp)
        {
            string ticks = timestamp.Ticks.ToString(CultureInfo.InvariantCulture);
            using (HMAC hmac = _SecureDataService.Value.GetHMAC())
            {
                return ticks + "." + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(ticks)));
            }
        }

        public bool AuthenticateWebRole(string token)
        {
            string[] parts = token?.Split('.');
            // NumberStyles.None rejects signs, blanks and separators, and the range check keeps
            // the DateTime constructor below from throwing on ticks it cannot hold; any malformed
            // or null token gives false.
            if (parts?.Length != 2 || !long.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out long ticks) ||
                ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
            {
                return false;
            }

            var timestamp = new DateTime(ticks, DateTimeKind.Utc);
            // Duration makes the age absolute, so a token up to five minutes in the future also
            // passes. The token is then rebuilt from its own ticks and must match exactly, which
            // proves the sender knows the HMAC secret.
            return (DateTime.UtcNow - timestamp).Duration() <= TokenLifeTime && CreateToken(timestamp) == token;
        }

        /// <summary>
        /// Asks every role for its StoredFiles list and returns one RemoteLargeFileInfo for each
        /// file that is complete, held by that role itself, and not among the local ids. A role
        /// that cannot be reached or answers with an error is logged and skipped, so the result may
        /// be partial.
        /// </summary>
        public async Task<IEnumerable<RemoteLargeFileInfo>> GetMissingFilesAsync(IEnumerable<LargeFileInfo> localFiles, CancellationToken cancellationToken)
        {
            var known = new HashSet<string>(localFiles.Select(f => f.Id));
            var missing = new List<RemoteLargeFileInfo>();
            foreach (Uri role in GetRoleAddresses())
            {
                try
                {
                    using (HttpResponseMessage response = await _Client.SendAsync(CreateRequest(HttpMethod.Get, Combine(role, "StoredFiles")), cancellationToken))
                    {
                        // A non-success status throws here and is caught below, so only that
                        // role's files are lost.
                        response.EnsureSuccessStatusCode();
                        var files = JsonConvert.DeserializeObject<List<LargeFileInfo>>(await response.Content.ReadAsStringAsync());
                        // Only files whose content the role holds itself.
                        foreach (LargeFileInfo file in files.Where(f => f.Status == LargeFileStatus.Ok && string.IsNullOrEmpty(f.RemoteWebPortalUrl) && known.Add(f.Id)))
                        {
                            // known.Add runs only after the status and URL checks have passed, so
                            // a file offered by several roles is taken from the first one and
                            // local ids never come back.
                            missing.Add(new RemoteLargeFileInfo(role, file));
                        }
                    }
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    // When cancellation has been requested the filter lets the exception through,
                    // ending the whole listing instead of moving on to the next role.
                    Trace.ExceptionAsWarning(ex, "The files of the Web Portal {0} could not be listed: {1}", role, ex.Message);
                }
            }

            return missing;
        }

        /// <summary>
        /// Sends a HEAD for File/&lt;folder&gt; to each role and builds the metadata from the first
        /// 200 OK answer's headers; returns null when no role has the file. Unlike the listing, a
        /// failing request here throws out of the loop.
        /// </summary>
        public async Task<LargeFileInfo> GetMetaDataFromOtherRolesAsync(string folder, CancellationToken cancellationToken)
        {
            foreach (Uri role in GetRoleAddresses())
            {
                // Any status but 200 OK, such as 404 from a role without the file, moves on to the
                // next role.
                using (HttpResponseMessage response = await _Client.SendAsync(CreateRequest(HttpMethod.Head, Combine(role, "File/" + folder)), cancellationToken))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        continue;
                    }

                    HttpContentHeaders headers = response.Content.Headers;
                    // Missing Content-Length gives size 0 and missing Last-Modified gives the
                    // current local time; quotes around the Content-Disposition file name are
                    // stripped. RemoteWebPortalUrl records which role answered.
                    return new LargeFileInfo
                    {
                        Id = folder,
                        FileName = headers.ContentDisposition?.FileName?.Trim('"'),
                        MimeType = headers.ContentType?.MediaType,
                        Size = headers.ContentLength ?? 0,
                        ContainerSize = headers.ContentLength ?? 0,
                        Created = headers.LastModified?.LocalDateTime ?? DateTime.Now,
                        Status = LargeFileStatus.Ok,
                        RemoteWebPortalUrl = role.AbsoluteUri,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Like the HEAD lookup, but fetches the body as a stream from the first role answering 200
        /// OK, or returns null.
        /// </summary>
        public async Task<INamedStream> GetFileFromOtherRolesAsync(string folder, CancellationToken cancellationToken)
        {
            foreach (Uri role in GetRoleAddresses())
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // instead of being buffered in memory.
                HttpResponseMessage response = await _Client.SendAsync(CreateRequest(HttpMethod.Get, Combine(role, "File/" + folder)), HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Only rejected responses are disposed here; the accepted one stays open
                    // because its content stream is handed to the caller.
                    response.Dispose();
                    continue;
                }

                return new NamedStream(response.Content.Headers.ContentDisposition?.FileName?.Trim('"'), await response.Content.ReadAsStreamAsync());
            }

            return null;
        }
    }
}
