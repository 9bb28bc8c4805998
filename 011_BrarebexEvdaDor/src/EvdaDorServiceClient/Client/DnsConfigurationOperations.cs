/*
 * Reads and replaces the DNS configuration at api/dnsConfiguration through the owning
 * EvdaDorClient's SendAsync. Both operations use the same path and differ only in HTTP method and
 * body. The GET returns a DnsConfiguration deserialized with the client's settings, and the PUT
 * sends a whole DnsConfiguration serialized the same way. The class keeps only the client
 * reference, so the calls have no required order.
 */
namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Microsoft.Rest;
    using Models;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// DnsConfiguration operations.
    /// </summary>
    public partial interface IDnsConfigurationOperations
    {
        /// <summary>
        /// Gets the current DNS configuration.
        /// </summary>
        Task<HttpOperationResponse<DnsConfiguration>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates the current DNS configuration.
        /// </summary>
        Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(DnsConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// DnsConfiguration operations: api/dnsConfiguration.
    /// </summary>
    public partial class DnsConfigurationOperations : IServiceOperations<EvdaDorClient>, IDnsConfigurationOperations
    {
        /// <summary>
        /// Initializes a new instance of the DnsConfigurationOperations class.
        /// </summary>
        public DnsConfigurationOperations(EvdaDorClient client)
        {
            // This reference is the only state; both operations send through it.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DnsConfiguration>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returned without awaiting, so the caller gets the task from SendAsync directly.
            return Client.SendAsync<DnsConfiguration>(HttpMethod.Get, "api/dnsConfiguration", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(DnsConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Sends with object as the type argument and awaits it, so the typed response can be
            // returned as the non-generic HttpOperationResponse it derives from.
            // ConfigureAwait(false) keeps the continuation off any captured synchronization
            // context.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/dnsConfiguration", configuration, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
