using System.Collections.Generic;
using Microsoft.Rest;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Extension methods for DnsMonitoringApi.
    /// </summary>
    public static class DnsMonitoringApiExtensions
    {
        /// <summary>
        /// Returns the current state of all DNS entries required for EvdaDor to work optimally.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static IList<DnsEntryStatus> Get(this IDnsMonitoringApi operations)
        {
            // Blocks until the status check returns. Errors are rethrown unwrapped through
            // GetAwaiter().GetResult().
            return operations.GetAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the current state of all DNS entries required for EvdaDor to work optimally.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<IList<DnsEntryStatus>> GetAsync(this IDnsMonitoringApi operations, CancellationToken cancellationToken = default)
        {
            // No custom headers are sent. ConfigureAwait(false) avoids resuming on the caller's
            // context, which the synchronous Get depends on.
            using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // The returned list is read before disposal. It can be null if the service sends
                // no body.
                return _result.Body;
            }
        }
    }
}
