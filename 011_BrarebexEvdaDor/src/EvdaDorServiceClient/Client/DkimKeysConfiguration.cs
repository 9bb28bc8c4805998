/*
 * Exposes the DKIM key configuration endpoints as typed async calls over one shared EvdaDorClient.
 * A single configuration is addressed by two strings, domain and name. Every key-based method
 * escapes each string with Uri.EscapeDataString and joins them as two path segments. It then
 * passes the method, path, body, headers and cancellation token to Client.SendAsync. Add sends a
 * whole DkimKeyConfiguration, while Update sends only a DkimKeyCoreConfiguration and takes the key
 * from the path. The class keeps no state other than the client.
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
    /// DkimKeysConfiguration operations.
    /// </summary>
    public partial interface IDkimKeysConfiguration
    {
        /// <summary>
        /// Gets all DKIM key configurations.
        /// </summary>
        Task<HttpOperationResponse<IList<DkimKeyConfiguration>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the DKIM key configuration with the given domain and name.
        /// </summary>
        Task<HttpOperationResponse<DkimKeyConfiguration>> Get1WithHttpMessagesAsync(string domain, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates a DKIM key configuration.
        /// </summary>
        Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(string domain, string name, DkimKeyCoreConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes a DKIM key configuration.
        /// </summary>
        Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(string domain, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a new DKIM key configuration.
        /// </summary>
        Task<HttpOperationResponse> AddWithHttpMessagesAsync(DkimKeyConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// DkimKeysConfiguration operations: api/dkimKeysConfiguration.
    /// </summary>
    public partial class DkimKeysConfiguration : IServiceOperations<EvdaDorClient>, IDkimKeysConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the DkimKeysConfiguration class.
        /// </summary>
        public DkimKeysConfiguration(EvdaDorClient client)
        {
            // Stored without a null check; a null client only fails when an operation first calls
            // through it.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<DkimKeyConfiguration>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // GET without content that returns every configuration as one
            // IList<DkimKeyConfiguration>.
            return Client.SendAsync<IList<DkimKeyConfiguration>>(HttpMethod.Get, "api/dkimKeysConfiguration", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DkimKeyConfiguration>> Get1WithHttpMessagesAsync(string domain, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each part is escaped on its own, so a '/' inside name becomes %2F and stays in one
            // segment: domain "d" and name "a/b" give "api/dkimKeysConfiguration/d/a%2Fb". A null
            // domain or name makes EscapeDataString throw ArgumentNullException before any request
            // is built.
            return Client.SendAsync<DkimKeyConfiguration>(HttpMethod.Get, "api/dkimKeysConfiguration/" + System.Uri.EscapeDataString(domain) + "/" + System.Uri.EscapeDataString(name), null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(string domain, string name, DkimKeyCoreConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The path carries the key and the body only the core settings; awaiting converts
            // HttpOperationResponse<object> to the non-generic HttpOperationResponse, which
            // returning the Task directly could not do.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/dkimKeysConfiguration/" + System.Uri.EscapeDataString(domain) + "/" + System.Uri.EscapeDataString(name), configuration, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(string domain, string name, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same escaped two-segment path as Get1WithHttpMessagesAsync, with no body, so the
            // same null and escaping rules apply.
            return await Client.SendAsync<object>(HttpMethod.Delete, "api/dkimKeysConfiguration/" + System.Uri.EscapeDataString(domain) + "/" + System.Uri.EscapeDataString(name), null, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> AddWithHttpMessagesAsync(DkimKeyConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Posts the whole configuration to the collection path with no key segments; unlike
            // the Add calls of the other operation classes, the result is untyped and no EntityId
            // is read back.
            return await Client.SendAsync<object>(HttpMethod.Post, "api/dkimKeysConfiguration", configuration, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
