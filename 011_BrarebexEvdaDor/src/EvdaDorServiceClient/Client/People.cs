/*
 * Exposes the people endpoints, covering synchronized groups and owned domains, as typed async
 * calls over one shared EvdaDorClient. Each method builds a path under api/people, escaping string
 * keys with Uri.EscapeDataString. It then passes the method, path, optional body, headers and
 * cancellation token to Client.SendAsync. Groups can only be read here, while owned domains can be
 * listed, added, updated and deleted. The reads keep a typed body, the owned-domain writes return
 * the untyped HttpOperationResponse, and the class holds no state besides the client.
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
    /// People operations.
    /// </summary>
    public partial interface IPeople
    {
        /// <summary>
        /// Gets all available synchronized groups.
        /// </summary>
        Task<HttpOperationResponse<IList<GroupReference>>> GetGroupsWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets an available synchronized group.
        /// </summary>
        Task<HttpOperationResponse<GroupReference>> GetGroupWithHttpMessagesAsync(string id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets all owned domains.
        /// </summary>
        Task<HttpOperationResponse<IList<OwnedDomain>>> GetOwnedDomainsWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a new owned domain.
        /// </summary>
        Task<HttpOperationResponse> AddOwnedDomainsWithHttpMessagesAsync(OwnedDomainCreateModel domain, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates an owned domain.
        /// </summary>
        Task<HttpOperationResponse> SetOwnedDomainWithHttpMessagesAsync(string domain, OwnedDomainUpdateModel model, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes an owned domain.
        /// </summary>
        Task<HttpOperationResponse> DeleteOwnedDomainWithHttpMessagesAsync(string domain, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// People operations: api/people.
    /// </summary>
    public partial class People : IServiceOperations<EvdaDorClient>, IPeople
    {
        /// <summary>
        /// Initializes a new instance of the People class.
        /// </summary>
        public People(EvdaDorClient client)
        {
            // Stored without a null check; a null client fails only when the first operation calls
            // through it.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<GroupReference>>> GetGroupsWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // GET without content; groups and owned domains are separate sub-collections under
            // api/people.
            return Client.SendAsync<IList<GroupReference>>(HttpMethod.Get, "api/people/groups", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<GroupReference>> GetGroupWithHttpMessagesAsync(string id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The string id is escaped, e.g. "a b" gives "api/people/groups/a%20b"; a null id
            // makes EscapeDataString throw ArgumentNullException before any request is built.
            return Client.SendAsync<GroupReference>(HttpMethod.Get, "api/people/groups/" + System.Uri.EscapeDataString(id), null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<OwnedDomain>>> GetOwnedDomainsWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Lists all owned domains in one response as IList<OwnedDomain>.
            return Client.SendAsync<IList<OwnedDomain>>(HttpMethod.Get, "api/people/ownedDomains", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> AddOwnedDomainsWithHttpMessagesAsync(OwnedDomainCreateModel domain, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The new domain travels only in the OwnedDomainCreateModel body, not in the path;
            // awaiting converts HttpOperationResponse<object> to the non-generic return type,
            // since Task<T> is not covariant.
            return await Client.SendAsync<object>(HttpMethod.Post, "api/people/ownedDomains", domain, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> SetOwnedDomainWithHttpMessagesAsync(string domain, OwnedDomainUpdateModel model, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The domain string in the path selects the entry and the OwnedDomainUpdateModel body
            // carries the new values; escaping keeps characters such as '/' or '?' inside that one
            // segment.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/people/ownedDomains/" + System.Uri.EscapeDataString(domain), model, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> DeleteOwnedDomainWithHttpMessagesAsync(string domain, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same escaped path as the update, without a body; the await is needed only to return
            // the non-generic response type.
            return await Client.SendAsync<object>(HttpMethod.Delete, "api/people/ownedDomains/" + System.Uri.EscapeDataString(domain), null, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
