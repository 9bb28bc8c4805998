using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using Microsoft.Rest;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Extension methods for Redis.
    /// </summary>
    public static class RedisExtensions
    {
        /// <summary>
        /// Gets the Redis configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static RedisConfiguration Get(this IRedis operations)
        {
            // Blocks the caller until the cache server configuration arrives;
            // ConfigureAwait(false) in GetAsync avoids a context deadlock on this wait.
            return operations.GetAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the Redis configuration.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<RedisConfiguration> GetAsync(this IRedis operations, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Null stands for no custom headers; the using block releases the response after the
            // body is read.
            using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // The configuration is returned before disposal, so it stays valid for the caller.
                return _result.Body;
            }
        }

        /// <summary>
        /// Updates the Redis settings.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// The new redis configuration.
        /// </param>
        public static void Update(this IRedis operations, RedisUpdateConfiguration configuration)
        {
            // The update has no return value; an error from the service appears only as an
            // exception thrown from GetResult.
            operations.UpdateAsync(configuration).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Updates the Redis settings.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='configuration'>
        /// The new redis configuration.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task UpdateAsync(this IRedis operations, RedisUpdateConfiguration configuration, CancellationToken cancellationToken = default(CancellationToken))
        {
            (await operations.UpdateWithHttpMessagesAsync(configuration, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }
    }
}
