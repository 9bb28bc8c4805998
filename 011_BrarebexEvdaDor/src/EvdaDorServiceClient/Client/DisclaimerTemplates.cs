/*
 * Exposes the disclaimer-template endpoints as typed async calls over one shared EvdaDorClient,
 * following the same pattern as the rule operations but with two extra draft calls. Each method
 * builds a path under api/disclaimerTemplates and passes the method, path, optional body, headers
 * and cancellation token to Client.SendAsync. The class keeps no record of drafts or earlier
 * calls. Any ordering between Update, CommitDraft and DiscardDraft is therefore left entirely to
 * the service.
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
    /// DisclaimerTemplates operations.
    /// </summary>
    public partial interface IDisclaimerTemplates
    {
        /// <summary>
        /// Gets all disclaimers.
        /// </summary>
        Task<HttpOperationResponse<IList<DisclaimerTemplateInfo>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the disclaimer.
        /// </summary>
        Task<HttpOperationResponse<DisclaimerTemplateInfo>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates a disclaimer.
        /// </summary>
        Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(int id, DisclaimerTemplate disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Removes a disclaimer.
        /// </summary>
        Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a new disclaimer.
        /// </summary>
        Task<HttpOperationResponse<EntityId>> AddWithHttpMessagesAsync(DisclaimerTemplate disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Saves the draft of the specified disclaimer.
        /// </summary>
        Task<HttpOperationResponse> CommitDraftWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Discards unsaved changes for the specified disclaimer.
        /// </summary>
        Task<HttpOperationResponse> DiscardDraftWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Creates the default templates.
        /// </summary>
        Task<HttpOperationResponse> CreateDefaultTemplatesWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// DisclaimerTemplates operations: api/disclaimerTemplates.
    /// </summary>
    public partial class DisclaimerTemplates : IServiceOperations<EvdaDorClient>, IDisclaimerTemplates
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerTemplates class.
        /// </summary>
        public DisclaimerTemplates(EvdaDorClient client)
        {
            // Kept without a null check; every operation dereferences it, so a null client fails
            // at the first call.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<DisclaimerTemplateInfo>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // GET without content; all templates come back at once, typed as
            // IList<DisclaimerTemplateInfo>.
            return Client.SendAsync<IList<DisclaimerTemplateInfo>>(HttpMethod.Get, "api/disclaimerTemplates", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DisclaimerTemplateInfo>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The id is appended as decimal text, e.g. id 3 gives the relative path
            // "api/disclaimerTemplates/3".
            return Client.SendAsync<DisclaimerTemplateInfo>(HttpMethod.Get, "api/disclaimerTemplates/" + id, null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(int id, DisclaimerTemplate disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The body is the full DisclaimerTemplate and the id in the path picks the target;
            // awaiting converts HttpOperationResponse<object> to the non-generic
            // HttpOperationResponse, since Task<T> is not covariant.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/disclaimerTemplates/" + id, disclaimer, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The DELETE carries no body, so the id alone names the template.
            return await Client.SendAsync<object>(HttpMethod.Delete, "api/disclaimerTemplates/" + id, null, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<EntityId>> AddWithHttpMessagesAsync(DisclaimerTemplate disclaimer, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Unlike Update, no id is sent; the response body is read as EntityId, and the Task is
            // returned directly because its type already matches.
            return Client.SendAsync<EntityId>(HttpMethod.Post, "api/disclaimerTemplates", disclaimer, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> CommitDraftWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Id 3 gives "api/disclaimerTemplates/3/commitDraft"; the POST has no body, so only
            // the id tells the service which draft is meant.
            return await Client.SendAsync<object>(HttpMethod.Post, "api/disclaimerTemplates/" + id + "/commitDraft", null, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> DiscardDraftWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same shape as CommitDraft with the "discardDraft" segment; calling both for one id
            // sends two independent requests, and nothing here checks whether a draft exists.
            return await Client.SendAsync<object>(HttpMethod.Post, "api/disclaimerTemplates/" + id + "/discardDraft", null, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> CreateDefaultTemplatesWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // An empty POST to a fixed segment with no typed body back, so the resulting templates
            // have to be fetched afterwards with GetWithHttpMessagesAsync.
            return await Client.SendAsync<object>(HttpMethod.Post, "api/disclaimerTemplates/createDefaultTemplates", null, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
