/*
 * Exposes the custom user field endpoints as typed async calls over one shared EvdaDorClient.
 * Fields are addressed by an int id appended to api/userCustomFields as decimal text. Every method
 * passes the method, path, optional body, headers and cancellation token to Client.SendAsync. Add
 * and Update both send a CustomUserField, while the reads return IdentifiableCustomUserField. The
 * class keeps no state besides the client.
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
    /// UserCustomFields operations.
    /// </summary>
    public partial interface IUserCustomFields
    {
        /// <summary>
        /// Gets all available custom user fields.
        /// </summary>
        Task<HttpOperationResponse<IList<IdentifiableCustomUserField>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets a specific custom user field and all of its options.
        /// </summary>
        Task<HttpOperationResponse<IdentifiableCustomUserField>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates a specific custom user field.
        /// </summary>
        Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(int id, CustomUserField field, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes a specific custom user field and all of its settings.
        /// </summary>
        Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Creates a new custom user field.
        /// </summary>
        Task<HttpOperationResponse<EntityId>> AddWithHttpMessagesAsync(CustomUserField field, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Creates default custom user fields for the available providers.
        /// </summary>
        Task<HttpOperationResponse<IList<IdentifiableCustomUserField>>> CreateDefaultFieldsWithHttpMessagesAsync(DefaultFieldsRequest request, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// UserCustomFields operations: api/userCustomFields.
    /// </summary>
    public partial class UserCustomFields : IServiceOperations<EvdaDorClient>, IUserCustomFields
    {
        /// <summary>
        /// Initializes a new instance of the UserCustomFields class.
        /// </summary>
        public UserCustomFields(EvdaDorClient client)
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
        public Task<HttpOperationResponse<IList<IdentifiableCustomUserField>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // GET without content; all fields come back in one response as
            // IList<IdentifiableCustomUserField>.
            return Client.SendAsync<IList<IdentifiableCustomUserField>>(HttpMethod.Get, "api/userCustomFields", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IdentifiableCustomUserField>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Id 5 gives the relative path "api/userCustomFields/5"; digits need no escaping.
            return Client.SendAsync<IdentifiableCustomUserField>(HttpMethod.Get, "api/userCustomFields/" + id, null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> UpdateWithHttpMessagesAsync(int id, CustomUserField field, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The id in the path selects the field and the body carries the CustomUserField;
            // awaiting converts HttpOperationResponse<object> to the non-generic
            // HttpOperationResponse, which returning the Task directly could not do.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/userCustomFields/" + id, field, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // DELETE with no body, so the id alone names the field to remove.
            return await Client.SendAsync<object>(HttpMethod.Delete, "api/userCustomFields/" + id, null, customHeaders, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<EntityId>> AddWithHttpMessagesAsync(CustomUserField field, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Posts to the collection path without an id and returns the Task directly, since its
            // type already matches; the body is read as EntityId.
            return Client.SendAsync<EntityId>(HttpMethod.Post, "api/userCustomFields", field, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<IdentifiableCustomUserField>>> CreateDefaultFieldsWithHttpMessagesAsync(DefaultFieldsRequest request, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Unlike the empty POSTs of the other create-default calls, this one sends a
            // DefaultFieldsRequest body and reads its 2xx body as
            // IList<IdentifiableCustomUserField>, so the created fields come back in the same
            // response.
            return Client.SendAsync<IList<IdentifiableCustomUserField>>(HttpMethod.Post, "api/userCustomFields/createDefaultFields", request, customHeaders, cancellationToken);
        }
    }
}
