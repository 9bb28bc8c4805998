namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Microsoft.Rest;
    using Models;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// DnsMonitoringApi operations.
    /// </summary>
    public partial interface IDnsMonitoringApi
    {
        /// <summary>
        /// Returns the current state of all DNS entries required for EvdaDor to work optimally.
        /// </summary>
        Task<HttpOperationResponse<IList<DnsEntryStatus>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// DnsMonitoringApi operations: api/dnsMonitoringApi.
    /// </summary>
    public partial class DnsMonitoringApi : IServiceOperations<EvdaDorClient>, IDnsMonitoringApi
    {
        /// <summary>
        /// Initializes a new instance of the DnsMonitoringApi class.
        /// </summary>
        public DnsMonitoringApi(EvdaDorClient client)
        {
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<DnsEntryStatus>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Client.SendAsync<IList<DnsEntryStatus>>(HttpMethod.Get, "api/dnsMonitoringApi", null, customHeaders, cancellationToken);
        }
    }
}
