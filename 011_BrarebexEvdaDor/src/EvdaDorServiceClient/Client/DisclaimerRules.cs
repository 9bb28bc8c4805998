/*
 * Wraps the disclaimer-rule endpoints as typed async calls that all share one EvdaDorClient. Every
 * method only picks an HTTP method, a relative path and an optional body, then hands them with the
 * caller's headers and cancellation token to Client.SendAsync. Nothing is validated, retried or
 * cached here, and the response status is not inspected. The reads and Add keep a typed result,
 * while Update, Delete and CreateDefaultRules return the untyped HttpOperationResponse. The class
 * holds no state besides the client.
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
    /// DisclaimerRules operations.
    /// </summary>
    public partial interface IDisclaimerRules
    {
        /// <summary>
        /// Gets a list of all disclaimer rules.
        /// </summary>
        Task<HttpOperationResponse<IList<DisclaimerRuleInfo>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets a single disclaimer rule.
        /// </summary>
        Task<HttpOperationResponse<DisclaimerRuleInfo>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates a disclaimer rule.
        /// </summary>
        Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(int id, DisclaimerRule disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes a disclaimer rule.
        /// </summary>
        Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a disclaimer rule.
        /// </summary>
        Task<HttpOperationResponse<EntityId>> AddWithHttpMessagesAsync(DisclaimerRule disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Creates the default rules.
        /// </summary>
        Task<HttpOperationResponse> CreateDefaultRulesWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// DisclaimerRules operations: api/disclaimerRules.
    /// </summary>
    public partial class DisclaimerRules : IServiceOperations<EvdaDorClient>, IDisclaimerRules
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerRules class.
        /// </summary>
        public DisclaimerRules(EvdaDorClient client)
        {
            // Stored as given with no null check; a null client is only noticed when the first
            // operation calls Client.SendAsync and throws NullReferenceException.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<DisclaimerRuleInfo>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Passing null as the body sends the GET without content; the whole list comes back in
            // one response as IList<DisclaimerRuleInfo>.
            return Client.SendAsync<IList<DisclaimerRuleInfo>>(HttpMethod.Get, "api/disclaimerRules", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DisclaimerRuleInfo>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The int id is appended as its decimal text, e.g. id 12 gives
            // "api/disclaimerRules/12"; digits need no escaping, unlike the string keys in the
            // DKIM and people operations.
            return Client.SendAsync<DisclaimerRuleInfo>(HttpMethod.Get, "api/disclaimerRules/" + id, null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(int id, DisclaimerRule disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Awaiting turns the HttpOperationResponse<object> into the non-generic
            // HttpOperationResponse this method returns, which returning the Task directly could
            // not do because Task<T> is not covariant; ConfigureAwait(false) keeps the
            // continuation off the caller's synchronization context.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/disclaimerRules/" + id, disclaimer, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same pattern as Update but with no body; whatever the DELETE returns is typed as
            // object and hidden behind the non-generic return type.
            return await Client.SendAsync<object>(HttpMethod.Delete, "api/disclaimerRules/" + id, null, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<EntityId>> AddWithHttpMessagesAsync(DisclaimerRule disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The Task is returned directly because its type already matches; the response body is
            // read as EntityId.
            return Client.SendAsync<EntityId>(HttpMethod.Post, "api/disclaimerRules", disclaimer, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> CreateDefaultRulesWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A fixed segment instead of an id follows the collection path, and the POST carries
            // no body, so nothing from the client shapes the defaults.
            return await Client.SendAsync<object>(HttpMethod.Post, "api/disclaimerRules/createDefaultRules", null, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
