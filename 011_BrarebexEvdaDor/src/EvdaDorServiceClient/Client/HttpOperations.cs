/*
 * Builds, sends and sorts out the single HTTP request behind each client operation. SendAsync
 * joins the path to the base URI, adds custom headers, attaches a stream or JSON body, and lets
 * the credentials prepare the request. After sending, it sorts the status into three outcomes: a
 * 2xx body is parsed as T, a declared error status comes back with no body, and any other status
 * throws. The two settings factories return fresh JsonSerializerSettings for request and response
 * bodies, differing only in indented output. Nothing is cached between calls.
 */
namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Microsoft.Rest;
    using Microsoft.Rest.Serialization;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Sends the one HTTP request of an operation for both service clients.
    /// </summary>
    internal static class HttpOperations
    {
        /// <summary>
        /// The error statuses the API description declares for every operation. They are returned
        /// to the caller without a body (EvdaDorClient and EvdaDorService turn them into their
        /// exceptions); any other status outside 2xx throws HttpOperationException.
        /// </summary>
        private static readonly int[] _DeclaredErrorStatuses = { 400, 401, 404, 409, 500 };

        /// <summary>
        /// The JSON settings of a client's request bodies.
        /// </summary>
        internal static JsonSerializerSettings CreateSerializationSettings() => new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter> { new Iso8601TimeSpanConverter() }
            };

        /// <summary>
        /// The JSON settings of a client's response bodies.
        /// </summary>
        internal static JsonSerializerSettings CreateDeserializationSettings() => new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter> { new Iso8601TimeSpanConverter() }
            };

        /// <summary>
        /// Sends <paramref name="method"/> to <paramref name="path"/> below the base URI, with the
        /// body as JSON (a stream is sent as it is), and reads a 2xx response body as
        /// <typeparamref name="T"/>.
        /// </summary>
        internal static async Task<HttpOperationResponse<T>> SendAsync<T>(HttpClient httpClient, ServiceClientCredentials credentials, System.Uri baseUri, JsonSerializerSettings serializationSettings, JsonSerializerSettings deserializationSettings, HttpMethod method, string path, object body, Dictionary<string, List<string>> customHeaders, CancellationToken cancellationToken)
        {
            var _baseUrl = baseUri.AbsoluteUri;
            // The base gets a trailing slash so the relative path is appended instead of replacing
            // its last segment: base path /svc becomes /svc/ and "api/people" resolves to
            // /svc/api/people, while without the slash it would resolve to /api/people.
            var _httpRequest = new HttpRequestMessage(method, new System.Uri(new System.Uri(_baseUrl + (_baseUrl.EndsWith("/") ? "" : "/")), path));
            if (customHeaders != null)
            {
                foreach (var _header in customHeaders)
                {
                    // Each header goes in with all its values; a name the request headers refuse,
                    // such as a content header, makes TryAddWithoutValidation return false and is
                    // skipped without error.
                    _httpRequest.Headers.TryAddWithoutValidation(_header.Key, _header.Value);
                }
            }

            string _requestContent = null;
            // A stream is wrapped, not read, so it must stay readable until the send;
            // _requestContent stays null, so an error's request wrapper then holds no body text.
            if (body is System.IO.Stream _stream)
            {
                _httpRequest.Content = new StreamContent(_stream);
                _httpRequest.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/octet-stream");
            }
            else if (body != null)
            {
                // Any other non-null body becomes UTF-8 JSON text, kept in _requestContent for the
                // error path; a null body leaves the request without content.
                _requestContent = SafeJsonConvert.SerializeObject(body, serializationSettings);
                _httpRequest.Content = new StringContent(_requestContent, System.Text.Encoding.UTF8);
                _httpRequest.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
            }

            // Credentials run after headers and content are in place, so they see the request as
            // it will be sent; with null credentials the request goes out unchanged.
            if (credentials != null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await credentials.ProcessHttpRequestAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();
            var _httpResponse = await httpClient.SendAsync(_httpRequest, cancellationToken).ConfigureAwait(false);
            var _statusCode = (int)_httpResponse.StatusCode;
            // A cancellation that arrives as the response comes in still stops the call before any
            // body is read or parsed.
            cancellationToken.ThrowIfCancellationRequested();
            string _responseContent = null;
            // For example, 200 or 204 go on to parsing and 404 is in the declared list and
            // returned as is, while 403 or 502 end up here and throw.
            if ((_statusCode < 200 || _statusCode > 299) && !_DeclaredErrorStatuses.Contains(_statusCode))
            {
                var ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", _httpResponse.StatusCode));
                if (_httpResponse.Content != null)
                {
                    // The body is read only so that it can be attached to the exception for
                    // diagnosis.
                    _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                ex.Request = new HttpRequestMessageWrapper(_httpRequest, _requestContent);
                ex.Response = new HttpResponseMessageWrapper(_httpResponse, _responseContent);
                // Both messages are disposed before the throw; the wrappers keep the request and
                // response text captured above.
                _httpRequest.Dispose();
                _httpResponse.Dispose();
                throw ex;
            }

            // From here on, the request and response belong to the returned result and this method
            // does not dispose them, so the caller must dispose the HttpOperationResponse.
            var _result = new HttpOperationResponse<T> { Request = _httpRequest, Response = _httpResponse };
            // Declared error statuses skip this block, so their Body stays default(T) and the
            // caller has to check the status code instead.
            if (_statusCode >= 200 && _statusCode <= 299 && _httpResponse.Content != null)
            {
                _responseContent = await _httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    _result.Body = SafeJsonConvert.DeserializeObject<T>(_responseContent, deserializationSettings);
                }
                catch (JsonException ex)
                {
                    _httpRequest.Dispose();
                    _httpResponse.Dispose();
                    // A body that is not valid JSON for T frees both messages and throws
                    // SerializationException with the raw text, so even a 2xx response can fail
                    // the call.
                    throw new SerializationException("Unable to deserialize the response.", _responseContent, ex);
                }
            }
            return _result;
        }
    }
}
