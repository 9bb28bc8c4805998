using System.Collections.Generic;
using Microsoft.Rest;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Extension methods for DkimKeysConfiguration.
    /// </summary>
    public static class DkimKeysConfigurationExtensions
    {
        /// <summary>
        /// Gets all DKIM key configurations matching the filter.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static IList<DkimKeyConfiguration> Get(this IDkimKeysConfiguration operations)
        {
            // Blocks the calling thread until the request completes. GetAwaiter().GetResult()
            // rethrows the original exception instead of wrapping it in an AggregateException. On
            // a thread with a single-threaded synchronization context this is only free of
            // deadlock because every awaited call below uses ConfigureAwait(false).
            return operations.GetAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets all DKIM key configurations matching the filter.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<IList<DkimKeyConfiguration>> GetAsync(this IDkimKeysConfiguration operations, CancellationToken cancellationToken = default)
        {
            // Passing null for custom headers sends only the default headers. The response wrapper
            // is disposed once Body has been read, which releases the underlying HTTP request and
            // response messages.
            using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // Body is already deserialized, so it stays usable after the using block disposes
                // the wrapper. When the service returns no body it is null rather than an empty
                // list.
                return _result.Body;
            }
        }

        /// <summary>
        /// Gets the DKIM key configuration with the given domain and name.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// </param>
        /// <param name='name'>
        /// </param>
        public static DkimKeyConfiguration Get1(this IDkimKeysConfiguration operations, string domain, string name)
        {
            // This is the synchronous counterpart of Get1Async. It blocks until the lookup by
            // domain and name finishes, and any service error surfaces here as the original
            // exception.
            return operations.Get1Async(domain, name).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the DKIM key configuration with the given domain and name.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// </param>
        /// <param name='name'>
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<DkimKeyConfiguration> Get1Async(this IDkimKeysConfiguration operations, string domain, string name, CancellationToken cancellationToken = default)
        {
            // Domain and name are passed straight through to the operations group. Any checks for
            // null or empty values happen there, not in this wrapper.
            using (var _result = await operations.Get1WithHttpMessagesAsync(domain, name, null, cancellationToken).ConfigureAwait(false))
            {
                // The deserialized key configuration is returned before the response wrapper is
                // disposed. It can be null if the response carried no body.
                return _result.Body;
            }
        }

        /// <summary>
        /// Updates a DKIM key configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// </param>
        /// <param name='name'>
        /// </param>
        /// <param name='configuration'>
        /// </param>
        public static void Update(this IDkimKeysConfiguration operations, string domain, string name, DkimKeyCoreConfiguration configuration)
        {
            // Update takes the core configuration type, while Add takes the full
            // DkimKeyConfiguration. The key is addressed by domain and name instead of by fields
            // inside the payload.
            operations.UpdateAsync(domain, name, configuration).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Updates a DKIM key configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// </param>
        /// <param name='name'>
        /// </param>
        /// <param name='configuration'>
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task UpdateAsync(this IDkimKeysConfiguration operations, string domain, string name, DkimKeyCoreConfiguration configuration, CancellationToken cancellationToken = default)
        {
            (await operations.UpdateWithHttpMessagesAsync(domain, name, configuration, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }

        /// <summary>
        /// Deletes a DKIM key configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// </param>
        /// <param name='name'>
        /// </param>
        public static void Delete(this IDkimKeysConfiguration operations, string domain, string name)
        {
            // Blocks until the delete request completes. There is no return value, so success is
            // signalled only by the absence of an exception.
            operations.DeleteAsync(domain, name).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes a DKIM key configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// </param>
        /// <param name='name'>
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task DeleteAsync(this IDkimKeysConfiguration operations, string domain, string name, CancellationToken cancellationToken = default)
        {
            (await operations.DeleteWithHttpMessagesAsync(domain, name, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }

        /// <summary>
        /// Adds a new DKIM key configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// </param>
        public static void Add(this IDkimKeysConfiguration operations, DkimKeyConfiguration configuration)
        {
            // Add sends a full DkimKeyConfiguration. Only the exception path reports failure,
            // because the response is discarded.
            operations.AddAsync(configuration).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Adds a new DKIM key configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task AddAsync(this IDkimKeysConfiguration operations, DkimKeyConfiguration configuration, CancellationToken cancellationToken = default)
        {
            (await operations.AddWithHttpMessagesAsync(configuration, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }
    }
}
