namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Microsoft.Rest;
    using Models;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Redis operations.
    /// </summary>
    public partial interface IRedis
    {
        /// <summary>
        /// Gets the Redis configuration.
        /// </summary>
        Task<HttpOperationResponse<RedisConfiguration>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates the Redis settings.
        /// </summary>
        Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(RedisUpdateConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Redis operations: api/redis.
    /// </summary>
    public partial class Redis : IServiceOperations<EvdaDorClient>, IRedis
    {
        /// <summary>
        /// Initializes a new instance of the Redis class.
        /// </summary>
        public Redis(EvdaDorClient client)
        {
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<RedisConfiguration>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Client.SendAsync<RedisConfiguration>(HttpMethod.Get, "api/redis", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(RedisUpdateConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await Client.SendAsync<object>(HttpMethod.Put, "api/redis", configuration, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
