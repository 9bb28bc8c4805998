/*
 * Runs a caller-supplied delegate against a freshly built generated client and turns any
 * non-success status into a CLR exception. Every Query and QueryAsync overload creates an
 * HttpClientHandler and a Client.EvdaDorClient over the stored base URI, and applies
 * ConfigureHandlerAndClient. It then waits for the delegate's task and either returns (nothing, or
 * the body for the generic forms) or throws the exception GetExceptionForResponse picks. The base
 * URI and optional credential, fixed at construction, are the only shared state.
 */
using Brarebex.EvdaDor.EvdaDorServiceClient.Client;
using Microsoft.Rest;
using Newtonsoft.Json.Serialization;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System;

namespace Brarebex.EvdaDor.EvdaDorServiceClient
{
    public class EvdaDorClient
    {
        private readonly Uri _WebApiUrl;
        /// <summary>
        /// Optional explicit credential; when null, ConfigureHandlerAndClient falls back to the
        /// running process's default credentials.
        /// </summary>
        private readonly NetworkCredential _Credentials;

        /// <summary>
        /// Initializes a new instance of the EvdaDorClient class.
        /// </summary>
        /// <param name="credentials">The credentials to use for authenticated requests.</param>
        /// <param name="webApiUrl">The base URI where the Web API is located.</param>
        public EvdaDorClient(Uri webApiUrl, NetworkCredential credentials = null)
        {
            _WebApiUrl = webApiUrl;
            _Credentials = credentials;
        }

        /// <summary>
        /// The delegate must return the task from the client it is given. Client and handler are
        /// disposed when this method returns or throws, so the delegate must not hold on to them.
        /// </summary>
        public void Query(Func<IEvdaDorClient, System.Threading.Tasks.Task<HttpOperationResponse>> action)
        {
            using (var handler = new HttpClientHandler())
            {
                using (var client = new Client.EvdaDorClient(_WebApiUrl, handler))
                {
                    ConfigureHandlerAndClient(handler, client);

                    // Blocks until the delegate's task finishes; GetResult rethrows a faulted
                    // task's own exception rather than an AggregateException.
                    var httpOperationResponse = action(client).ConfigureAwait(false).GetAwaiter().GetResult();

                    // Any 2xx status counts as success: a 204 returns silently, while a 404 falls
                    // through to the throw.
                    if (httpOperationResponse.Response.IsSuccessStatusCode)
                        return;

                    throw GetExceptionForResponse(httpOperationResponse.Response);
                }
            }
        }

        public T Query<T>(Func<IEvdaDorClient, System.Threading.Tasks.Task<HttpOperationResponse<T>>> action)
        {
            // The UseDefaultCredentials set here is overwritten by ConfigureHandlerAndClient
            // whenever an explicit credential was supplied.
            using (var handler = new HttpClientHandler {UseDefaultCredentials = true})
            {
                using (var client = new Client.EvdaDorClient(_WebApiUrl, handler))
                {
                    ConfigureHandlerAndClient(handler, client);

                    var httpOperationResponse = action(client).ConfigureAwait(false).GetAwaiter().GetResult();

                    if (httpOperationResponse.Response.IsSuccessStatusCode)
                        return httpOperationResponse.Body;

                    throw GetExceptionForResponse(httpOperationResponse.Response);
                }
            }
        }

        public async System.Threading.Tasks.Task QueryAsync(Func<IEvdaDorClient, System.Threading.Tasks.Task<HttpOperationResponse>> action)
        {
            using (var handler = new HttpClientHandler())
            {
                using (var client = new Client.EvdaDorClient(_WebApiUrl, handler))
                {
                    ConfigureHandlerAndClient(handler, client);

                    var httpOperationResponse = await action(client).ConfigureAwait(false);

                    if (httpOperationResponse.Response.IsSuccessStatusCode)
                        return;

                    throw GetExceptionForResponse(httpOperationResponse.Response);
                }
            }
        }

        public async System.Threading.Tasks.Task<T> QueryAsync<T>(Func<IEvdaDorClient, System.Threading.Tasks.Task<HttpOperationResponse<T>>> action)
        {
            using (var handler = new HttpClientHandler())
            {
                using (var client = new Client.EvdaDorClient(_WebApiUrl, handler))
                {
                    ConfigureHandlerAndClient(handler, client);

                    var httpOperationResponse = await action(client).ConfigureAwait(false);

                    if (httpOperationResponse.Response.IsSuccessStatusCode)
                        return httpOperationResponse.Body;

                    throw GetExceptionForResponse(httpOperationResponse.Response);
                }
            }
        }

        /// <summary>
        /// Runs before the delegate sends anything, because HttpClientHandler rejects property
        /// changes once it has started sending requests.
        /// </summary>
        private void ConfigureHandlerAndClient(HttpClientHandler handler, IEvdaDorClient client)
        {
            // A null credential sends the identity of the running process; otherwise only the
            // supplied NetworkCredential is offered.
            if (_Credentials == null)
            {
                handler.UseDefaultCredentials = true;
            }
            else
            {
                handler.UseDefaultCredentials = false;
                handler.Credentials = _Credentials;
            }

            // Outgoing JSON property names are written in camelCase, so HostName is sent as
            // hostName.
            client.SerializationSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            // Accepts a server certificate only when the platform reported no SSL policy errors,
            // so a name mismatch or an untrusted chain fails the request.
            handler.ServerCertificateCustomValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Maps a failed status to an exception type. 400 gives ArgumentException and 401 gives
        /// UnauthorizedAccessException. 404, 409 and 500 give InvalidOperationException with fixed
        /// messages, and any other code, such as 503, gives InvalidOperationException carrying the
        /// status and reason phrase.
        /// </summary>
        private static Exception GetExceptionForResponse(HttpResponseMessage responseMessage)
        {
            switch (responseMessage.StatusCode)
            {
                case HttpStatusCode.NotFound:
                    return new InvalidOperationException("The requested resource was not found.");

                case HttpStatusCode.BadRequest:
                    return new ArgumentException("A parameter was invalid.");

                case HttpStatusCode.InternalServerError:
                    return new InvalidOperationException("An unexpected error occurred on the server. The error has been logged on the server.");

                case HttpStatusCode.Conflict:
                    return new InvalidOperationException("The operation could not be completed due to a conflict on the server.");

                case HttpStatusCode.Unauthorized:
                    return new UnauthorizedAccessException();

                default:
                    return new InvalidOperationException($"An unexpected response has been received from the server. Status {responseMessage.StatusCode}: {responseMessage.ReasonPhrase}.");
            }
        }
    }
}
