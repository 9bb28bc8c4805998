using Microsoft.Rest;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Extension methods for DnsConfigurationOperations.
    /// </summary>
    public static class DnsConfigurationOperationsExtensions
    {
        /// <summary>
        /// Gets the current DNS configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static DnsConfiguration Get(this IDnsConfigurationOperations operations)
        {
            // This synchronous wrapper blocks the caller. It stays free of deadlock for the same
            // reason as the other wrappers: the inner await uses ConfigureAwait(false).
            return operations.GetAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the current DNS configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<DnsConfiguration> GetAsync(this IDnsConfigurationOperations operations, CancellationToken cancellationToken = default)
        {
            // The wrapper is disposed after Body is read, so callers never handle the raw HTTP
            // messages.
            using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // Returns the deserialized configuration, or null when the response has no body.
                return _result.Body;
            }
        }

        /// <summary>
        /// Updates the current DNS configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// </param>
        public static void Update(this IDnsConfigurationOperations operations, DnsConfiguration configuration)
        {
            // The whole DnsConfiguration object is sent. To change a single setting, read the
            // current object with Get first and send back the modified copy, so that unrelated
            // settings are not sent as defaults.
            operations.UpdateAsync(configuration).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Updates the current DNS configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task UpdateAsync(this IDnsConfigurationOperations operations, DnsConfiguration configuration, CancellationToken cancellationToken = default)
        {
            (await operations.UpdateWithHttpMessagesAsync(configuration, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }
    }
}
