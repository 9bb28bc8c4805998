/*
 * Runs a caller's delegate against a new generated service client built from the supplied
 * ServiceClientCredentials, and converts unsuccessful responses into CLR exceptions. It keeps no
 * state and does no handler, serializer or certificate setup of its own: credentials arrive with
 * each call, and the client is constructed with only those. Each Query or QueryAsync overload
 * disposes the client once the delegate's task completes. On a 2xx status it returns nothing or
 * the response body; otherwise it throws whatever GetExceptionForResponse selects.
 */
using Microsoft.Rest;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Http;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices;
// ReSharper disable UnusedMember.Global

namespace Brarebex.EvdaDor.EvdaDorServiceClient
{
    public class EvdaDorService
    {
        /// <summary>
        /// The delegate must use the client only within the task it returns, because the client is
        /// disposed as soon as that task has been waited on.
        /// </summary>
        public void Query(Func<IEvdaDorServiceClient, System.Threading.Tasks.Task<HttpOperationResponse>> action, ServiceClientCredentials credentials)
        {
            using (var client = new ManagementConsole.EvdaDorServices.EvdaDorServiceClient(credentials))
            {
                // GetResult blocks the calling thread and surfaces a faulted task's original
                // exception.
                var httpOperationResponse = action(client).ConfigureAwait(false).GetAwaiter().GetResult();

                if (httpOperationResponse.Response.IsSuccessStatusCode)
                    return;

                throw GetExceptionForResponse(httpOperationResponse.Response);
            }
        }

        /// <summary>
        /// Body is returned only for 2xx statuses, so a 4xx or 5xx response throws instead of
        /// yielding a null or partial body.
        /// </summary>
        public T Query<T>(Func<IEvdaDorServiceClient, System.Threading.Tasks.Task<HttpOperationResponse<T>>> action, ServiceClientCredentials credentials)
        {
            using (var client = new ManagementConsole.EvdaDorServices.EvdaDorServiceClient(credentials))
            {
                var httpOperationResponse = action(client).ConfigureAwait(false).GetAwaiter().GetResult();

                if (httpOperationResponse.Response.IsSuccessStatusCode)
                    return httpOperationResponse.Body;

                throw GetExceptionForResponse(httpOperationResponse.Response);
            }
        }

        /// <summary>
        /// The async forms await with ConfigureAwait(false), so the success check and the throw may
        /// run off the caller's synchronization context.
        /// </summary>
        public async System.Threading.Tasks.Task QueryAsync(Func<IEvdaDorServiceClient, System.Threading.Tasks.Task<HttpOperationResponse>> action, ServiceClientCredentials credentials)
        {
            using (var client = new ManagementConsole.EvdaDorServices.EvdaDorServiceClient(credentials))
            {
                var httpOperationResponse = await action(client).ConfigureAwait(false);

                if (httpOperationResponse.Response.IsSuccessStatusCode)
                    return;

                throw GetExceptionForResponse(httpOperationResponse.Response);
            }
        }

        public async System.Threading.Tasks.Task<T> QueryAsync<T>(Func<IEvdaDorServiceClient, System.Threading.Tasks.Task<HttpOperationResponse<T>>> action, ServiceClientCredentials credentials)
        {
            using (var client = new ManagementConsole.EvdaDorServices.EvdaDorServiceClient(credentials))
            {
                var httpOperationResponse = await action(client).ConfigureAwait(false);

                if (httpOperationResponse.Response.IsSuccessStatusCode)
                    return httpOperationResponse.Body;

                throw GetExceptionForResponse(httpOperationResponse.Response);
            }
        }

        /// <summary>
        /// This mirrors the mapping in EvdaDorClient, so the same status code yields the same
        /// exception type from both wrappers.
        /// </summary>
        private static Exception GetExceptionForResponse(HttpResponseMessage responseMessage)
        {
            // A 409 Conflict gives an InvalidOperationException about a conflict, while an
            // unlisted code such as 403 gives the generic message with status and reason phrase.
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
