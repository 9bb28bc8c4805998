/*
 * Talks to the OpenKeys web service over HTTP to look up certificates for an email address and to
 * publish certificates, while subclasses supply the URLs and the notification for failed
 * publishes. Every request carries a bearer token taken from the license's API key, and all
 * instances share one static HttpClient. A lookup maps 404 to an empty result and other failures
 * to exceptions. Publishing posts each certificate as its own task; every failure is logged to the
 * trace and returned as a FailedCertificatePublishRequest, and the collected failures go to
 * SendAdministrativeNotification in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.Security.Exceptions;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.EvdaDor.Serialization;
using Brarebex.Net;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// An abstract implementation of an OpenKeys service.
    /// </summary>
    public abstract class OpenKeysService : IOpenKeysService
    {
        /// <summary>
        /// Shared by every instance and subclass; credentials are set on each request message, not
        /// on the client's default headers, so concurrent requests do not overwrite each other's
        /// settings.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Registered under the "Open Keys" category in the constructor; every verbose and error
        /// message of this class is written here.
        /// </summary>
        private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.Security.Cryptography.OpenKeys");
        /// <summary>
        /// The API key is read from the license service for each request rather than being cached
        /// in this class.
        /// </summary>
        private readonly ILicenseService _LicenseService;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="licenseService">The <see cref="ILicenseService"/> used to retrieve the API key from the license.</param>
        /// <param name="diagnosticsService">The diagnostics service used for registering the trace category.</param>
        protected OpenKeysService([NotNull] ILicenseService licenseService, [NotNull] IDiagnosticsService diagnosticsService)
        {
            // The diagnostics service is used only here in the constructor, while the license
            // service is kept for later requests.
            if (diagnosticsService == null)
                throw new ArgumentNullException(nameof(diagnosticsService));

            _LicenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));

            diagnosticsService.RegisterTraceCategory("Open Keys", _Trace);
        }

        private void AddAuthentication(HttpRequestMessage message)
        {
            // Called on every message before it is sent, because the shared client is created
            // without any default headers.
            message.Headers.Authorization = new AuthenticationHeaderValue("BEARER", _LicenseService.ApiKey.Key);
        }

        /// <summary>
        /// Sends an email to the configured administrator about publish failures.
        /// </summary>
        /// <param name="failedRequests">The certificates and errors to list.</param>
        protected abstract void SendAdministrativeNotification([NotNull, ItemNotNull] IEnumerable<FailedCertificatePublishRequest> failedRequests);

        /// <summary>
        /// Returns the URL for querying certificates for the given <paramref name="address"/>.
        /// </summary>
        /// <param name="address">The address that is to be queried.</param>
        /// <returns>Returns a fully qualified URL.</returns>
        protected abstract string GetLookupUrl([NotNull] EmailAddress address);

        /// <summary>
        /// Returns the URL for publishing certificates.
        /// </summary>
        /// <returns>Returns a fully qualified URL.</returns>
        protected abstract string GetPublishUrl();

        /// <summary>
        /// Imports the whole response body as a certificate collection without a password;
        /// EphemeralKeySet keeps any private key out of persistent key storage, and Exportable
        /// allows it to be exported.
        /// </summary>
        private X509Certificate2Collection ParseLookupResponse(byte[] responseContent)
        {
            X509Certificate2Collection coll = new X509Certificate2Collection();
            coll.Import(responseContent, null, X509KeyStorageFlags.EphemeralKeySet | X509KeyStorageFlags.Exportable);

            _Trace.Verbose("Certificate collection contains {0} certificates.", coll.Count);

            return coll;
        }

        /// <summary>
        /// Retrieves all certificates associated with the given address.
        /// </summary>
        /// <param name="address">The address to query.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <exception cref="OpenKeysGetCertificateException">If the certificate couldn't be retrieved.</exception>
        /// <returns>Returns the certificates associated with the given address.</returns>
        public async Task<IEnumerable<X509Certificate2>> GetCertificatesAsync(EmailAddress address, CancellationToken cancellationToken)
        {
            using (TraceOperation operation = _Trace.StartOperation("Looking up public certificates for {0} on OpenKeys", address))
            {
                using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, GetLookupUrl(address)))
                {
                    AddAuthentication(message);

                    _Trace.Verbose("Sending GET request to {0}", message.RequestUri);

                    // The cancellation token is passed only to SendAsync; the body reads below are
                    // called without it.
                    using (HttpResponseMessage response = await HttpClient.SendAsync(message, cancellationToken))
                    {
                        _Trace.Verbose("Received response. HTTP status code {0} ({1})", response.StatusCode, response.ReasonPhrase);

                        // A 404 means OpenKeys holds nothing for the address and is treated as an
                        // empty result, not as an error.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            _Trace.Verbose("No keys found for {0}. Returning empty result.", address);
                            return Enumerable.Empty<X509Certificate2>();
                        }
                        else if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            // A 503 is raised as InvalidOperationException, so callers that catch
                            // only OpenKeysGetCertificateException will not catch it.
                            throw new InvalidOperationException("The OpenKeys service is currently unavailable. No Certificates could be retrieved.");
                        }
                        else if (response.IsSuccessStatusCode == false)
                        {
                            // Every other non-success status becomes an
                            // OpenKeysGetCertificateException carrying the address, status code
                            // and reason.
                            throw new OpenKeysGetCertificateException(address, response.StatusCode, response.ReasonPhrase);
                        }

                        // The body is buffered in full because the import needs the complete byte
                        // array.
                        var responseContent = await response.Content.ReadAsByteArrayAsync();

                        _Trace.Verbose("Read {0} bytes from response.", responseContent.Length);
                        // The certificates are built from the buffered bytes, so they stay usable
                        // after the response is disposed at the end of the using block.
                        return ParseLookupResponse(responseContent).Cast<X509Certificate2>();
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the given certificates and possibly sends an administrative notification.
        /// </summary>
        /// <param name="certificates">The certificates to publish. May not be null or empty.</param>
        /// <param name="overwrite">If true, existing certificates for the same person will be deleted before publishing the new one, if they are different.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A task that publishes the certificates</returns>
        public async Task PublishCertificatesAsync(IEnumerable<X509Certificate2> certificates, bool overwrite, CancellationToken cancellationToken)
        {
            using (TraceOperation operation = _Trace.StartOperation("Publishing certificates to OpenKeys"))
            {
                // Maps each certificate to a PublishCertificateAsync task and awaits them
                // together; each result is null for a published certificate, or a failure record
                // otherwise.
                FailedCertificatePublishRequest[] requests = await certificates
                    .Select(certificate => PublishCertificateAsync(certificate, overwrite, cancellationToken))
                    .WhenAll(TaskExecutionMode.Parallel);

                _Trace.Verbose("Finished publish requests for {0} certificates", requests.Length);

                // Drops the null entries that mark successes. For example, publishing three
                // certificates where one is answered with 400 leaves a single failure.
                IReadOnlyCollection<FailedCertificatePublishRequest> failedRequests = requests.NotNull().MaterializeIfRequired();

                // The notification goes out once per call with all failures, and not at all when
                // every certificate was created or the input was empty.
                if (failedRequests.Any())
                {
                    _Trace.Verbose("Sending administrative notification for {0} failed publish requests.", failedRequests.Count);
                    SendAdministrativeNotification(failedRequests);
                }
            }
        }

        /// <summary>
        /// Publishes the given certificate and logs possible failures.
        /// </summary>
        /// <param name="certificate">The certificate to publish.</param>
        /// <param name="overwrite">If true, existing certificates for the same person will be deleted before publishing the new one, if they are different.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A task that publishes the certificate.</returns>
        private async Task<FailedCertificatePublishRequest> PublishCertificateAsync(X509Certificate2 certificate, bool overwrite, CancellationToken cancellationToken)
        {
            // The certificate must not be null, since its thumbprint is read for the trace before
            // any request is built.
            using (TraceOperation operation = _Trace.StartOperation("Publishing certificate {0} to OpenKeys", certificate.Thumbprint))
            {
                using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, GetPublishUrl()))
                {
                    AddAuthentication(message);

                    // The body holds the certificate's display name, its DER bytes as base64 and
                    // the overwrite flag.
                    string content = JsonSerialize.Serialize(new PublishCertificateData(certificate, overwrite));

                    _Trace.Verbose("JSON data: {0}", content);

                    message.Content = new StringContent(content, Encoding.UTF8, "application/json");

                    _Trace.Verbose("Sending POST request to {0}", message.RequestUri);

                    using (HttpResponseMessage response = await HttpClient.SendAsync(message, cancellationToken))
                    {
                        _Trace.Verbose("Received response. HTTP status code {0} ({1})", response.StatusCode, response.ReasonPhrase);

                        // Only 201 Created counts as success, and any other status, including 200,
                        // is a failure. Null is the success marker that PublishCertificatesAsync
                        // filters out.
                        if (response.StatusCode == HttpStatusCode.Created)
                        {
                            _Trace.Verbose("Certificate {0} successfully published.", certificate.Thumbprint);
                            return null;
                        }

                        _Trace.Verbose("Certificate {0} could not be published.", certificate.Thumbprint);

                        FailedCertificatePublishRequest failedRequest;

                        // Only a 400 body is parsed as a PublishCertificateError, whose code
                        // LogPublishFailure turns into a cause line; for any other status
                        // OpenKeysError stays null, and the log falls back to the HTTP status.
                        if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            string responseContent = await response.Content.ReadAsStringAsync();

                            _Trace.Verbose("Received response: {0}", responseContent);

                            var error = JsonSerialize.Deserialize<PublishCertificateError>(responseContent);
                            failedRequest = new FailedCertificatePublishRequest(certificate, response.StatusCode, response.ReasonPhrase, error);
                        }
                        else
                        {
                            failedRequest = new FailedCertificatePublishRequest(certificate, response.StatusCode, response.ReasonPhrase);
                        }

                        // Each failure is logged here on its own, before being returned for the
                        // combined administrative notification.
                        LogPublishFailure(failedRequest);
                        return failedRequest;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a multi-line error text: a cause line chosen from the OpenKeys error code, or
        /// from the HTTP status when there is none, then a separator and the certificate's subject,
        /// issuer, thumbprint and serial number, all written as one trace error.
        /// </summary>
        private void LogPublishFailure([NotNull] FailedCertificatePublishRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            StringBuilder description = new StringBuilder();

            description.AppendLine("A certificate could not be published to OpenKeys.");

            PublishCertificateError errorInfo = request.OpenKeysError;
            if (errorInfo != null)
            {
                // Codes not listed here add no cause line, so the text goes straight on to the
                // separator.
                switch (errorInfo.Code)
                {
                    case OpenKeysPublishCertificateErrorCode.MissingName:
                        description.AppendLine("The publish request contained no name.");
                        break;
                    case OpenKeysPublishCertificateErrorCode.InvalidCertificate:
                        description.AppendLine("The certificate is invalid.");
                        break;
                    case OpenKeysPublishCertificateErrorCode.ValidationFailed:
                        // Uses Append rather than AppendLine because the reasons or a closing
                        // period finish this sentence.
                        description.Append("The certificate validation failed");

                        // A null or empty error list and NoError entries all count as giving no
                        // reason. For example, [NoError, UntrustedRoot] leaves one flag and gives
                        // "The certificate validation failed due to the following reason:
                        // UntrustedRoot".
                        var errorFlags = errorInfo.CertificateErrors.IsNullOrEmpty()
                            ? Array.Empty<X509ChainStatusFlags>()
                            : errorInfo.CertificateErrors.Where(x => x != X509ChainStatusFlags.NoError).MaterializeIfRequired();

                        if (errorFlags.Any())
                        {
                            // Two or more flags are listed one per line as "- Flag", while a
                            // single flag stays on the same line as the sentence.
                            if (errorFlags.Count > 1)
                            {
                                description.AppendLine(" due to the following reasons:");
                                foreach (var error in errorFlags)
                                {
                                    description.AppendLineFormat("- {0}", error);
                                }
                            }
                            else
                            {
                                description.AppendLineFormat(" due to the following reason: {0}", errorFlags.Single());
                            }
                        }
                        else
                        {
                            // With no usable flag, the sentence simply ends with a period.
                            description.AppendLine(".");
                        }
                        break;
                    case OpenKeysPublishCertificateErrorCode.NoAssociatedEMailAddresses:
                        description.AppendLine("The certificate contains no associated mail addresses.");
                        break;
                    case OpenKeysPublishCertificateErrorCode.Conflict:
                        description.AppendLine("The certificate has already been published.");
                        break;
                    case OpenKeysPublishCertificateErrorCode.UnsuitableForEncryption:
                        description.AppendLine("The certificate can't be used for mail encryption.");
                        break;
                    case OpenKeysPublishCertificateErrorCode.NotAnEndCertificate:
                        description.AppendLine("The certificate is not an end certificate.");
                        break;
                    case OpenKeysPublishCertificateErrorCode.Unknown:
                        description.AppendLine("An unknown error occured.");
                        break;
                }
            }
            else
            {
                // Writes the numeric code with the reason, for example "Open Keys returned the
                // status code 500 (Internal Server Error).".
                description.AppendLineFormat("Open Keys returned the status code {0} ({1}).", (int)request.HttpStatusCode, request.HttpStatusDescription);
            }

            description.AppendLine();
            // Forty dashes, with blank lines around them, separate the cause from the certificate
            // details.
            description.AppendLine(new string('-', 40));
            description.AppendLine();

            description.AppendLine("Certificate details:");
            description.AppendLineFormat("Subject: {0}", request.Certificate.Subject);
            description.AppendLineFormat("Issuer: {0}", request.Certificate.Issuer);
            description.AppendLineFormat("Thumbprint: {0}", request.Certificate.Thumbprint);
            description.AppendLineFormat("Serialnumber: {0}", request.Certificate.SerialNumber);

            _Trace.Error(description.ToString());
        }

        /// <summary>
        /// JSON payload of a publish POST. The certificate overload is the one this class uses, and
        /// the JsonConstructor overload lets the payload be rebuilt from JSON with a name and
        /// certificate text that are not null.
        /// </summary>
        private class PublishCertificateData
        {
            [PublicAPI]
            public string FullName { get; set; }

            [PublicAPI]
            public string SerializedCertificate { get; set; }

            [PublicAPI]
            public bool Overwrite { get; set; }

            [JsonConstructor]
            public PublishCertificateData(string fullName, string serializedCertificate, bool overwrite)
            {
                FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));
                SerializedCertificate = serializedCertificate ?? throw new ArgumentNullException(nameof(serializedCertificate));
                Overwrite = overwrite;
            }

            public PublishCertificateData(X509Certificate2 certificate, bool overwrite)
            {
                FullName = certificate.GetDisplayName();
                // RawData is the certificate's DER encoding, sent as base64 text.
                SerializedCertificate = Convert.ToBase64String(certificate.RawData);
                Overwrite = overwrite;
            }
        }

        /// <summary>
        /// Represents a failed certificate publish request.
        /// </summary>
        protected class FailedCertificatePublishRequest
        {
            /// <summary>
            /// Kept so that both the log and the administrative notification can describe the
            /// certificate.
            /// </summary>
            public X509Certificate2 Certificate { get; }

            public HttpStatusCode HttpStatusCode { get; }

            public string HttpStatusDescription { get; }

            /// <summary>
            /// Set only for 400 responses whose body was parsed; null in every other case.
            /// </summary>
            [CanBeNull]
            public PublishCertificateError OpenKeysError { get; }

            public FailedCertificatePublishRequest(X509Certificate2 certificate, HttpStatusCode httpStatusCode, string httpStatusDescription, [CanBeNull] PublishCertificateError openKeysError = null)
            {
                Certificate = certificate;
                HttpStatusCode = httpStatusCode;
                HttpStatusDescription = httpStatusDescription;
                OpenKeysError = openKeysError;
            }
        }
        /// <summary>
        /// Represents an error during the publish process.
        /// </summary>
        [UsedImplicitly]
        protected class PublishCertificateError
        {
            /// <summary>
            /// Copies the errors into a list, so the value no longer depends on the caller's
            /// sequence; a null argument leaves CertificateErrors null, which LogPublishFailure
            /// treats like an empty list.
            /// </summary>
            public PublishCertificateError(OpenKeysPublishCertificateErrorCode code, IEnumerable<X509ChainStatusFlags> certificateErrors = null)
            {
                Code = code;
                CertificateErrors = certificateErrors?.ToList();
            }

            public OpenKeysPublishCertificateErrorCode Code { get; }

            public IEnumerable<X509ChainStatusFlags> CertificateErrors { get; }
        }
    }
}
