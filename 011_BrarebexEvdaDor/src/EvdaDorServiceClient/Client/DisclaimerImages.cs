/*
 * Maps the disclaimer image operations onto requests under api/disclaimerImages. Each method hands
 * its HTTP method, relative path and optional body to the owning EvdaDorClient's SendAsync, which
 * applies the client's base URI, HTTP pipeline and JSON settings. The collection path serves
 * listing (GET) and importing (POST), while the per-id path serves reading, renaming (PUT) and
 * deleting. No state is kept besides the client reference, so the calls may be made in any order.
 * EvdaDorClient creates one instance, passing itself, and exposes it through its DisclaimerImages
 * property.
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
    /// DisclaimerImages operations.
    /// </summary>
    public partial interface IDisclaimerImages
    {
        /// <summary>
        /// Gets all disclaimer images.
        /// </summary>
        Task<HttpOperationResponse<IList<DisclaimerImage>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the disclaimer image identified by [id].
        /// </summary>
        Task<HttpOperationResponse<DisclaimerImage>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Changes the name of the disclaimer image identified by [id].
        /// </summary>
        Task<HttpOperationResponse<DisclaimerImage>> UpdateWithHttpMessagesAsync(int id, DisclaimerImageName imageName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes the disclaimer image identified by [id].
        /// </summary>
        Task<HttpOperationResponse<object>> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Imports a given image; the stream is sent as the request body.
        /// </summary>
        Task<HttpOperationResponse<DisclaimerImage>> AddWithHttpMessagesAsync(System.IO.Stream content, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// DisclaimerImages operations: api/disclaimerImages.
    /// </summary>
    public partial class DisclaimerImages : IServiceOperations<EvdaDorClient>, IDisclaimerImages
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerImages class.
        /// </summary>
        public DisclaimerImages(EvdaDorClient client)
        {
            // Stores the owner without a null check; every operation below dereferences it, so a
            // null client surfaces only when a request is sent.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<IList<DisclaimerImage>>> GetWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Passes null as the body so the GET carries no content, and asks for the response
            // JSON as a list of images.
            return Client.SendAsync<IList<DisclaimerImage>>(HttpMethod.Get, "api/disclaimerImages", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DisclaimerImage>> GetByIdWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The id is appended as is, without a range check: id 42 yields
            // api/disclaimerImages/42 and -1 yields api/disclaimerImages/-1.
            return Client.SendAsync<DisclaimerImage>(HttpMethod.Get, "api/disclaimerImages/" + id, null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DisclaimerImage>> UpdateWithHttpMessagesAsync(int id, DisclaimerImageName imageName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Uses the same per-id path as the GET, but sends the DisclaimerImageName as the PUT
            // body. It is serialized with the client's SerializationSettings, so it becomes an
            // object with a single name property, and the renamed image is read from the response.
            return Client.SendAsync<DisclaimerImage>(HttpMethod.Put, "api/disclaimerImages/" + id, imageName, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<object>> DeleteWithHttpMessagesAsync(int id, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The type argument object means any body the service returns is deserialized untyped
            // rather than into a model.
            return Client.SendAsync<object>(HttpMethod.Delete, "api/disclaimerImages/" + id, null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public Task<HttpOperationResponse<DisclaimerImage>> AddWithHttpMessagesAsync(System.IO.Stream content, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The stream itself is passed as the body of a POST to the collection path, unlike the
            // other bodies here, which are model objects; the response is read as the imported
            // image.
            return Client.SendAsync<DisclaimerImage>(HttpMethod.Post, "api/disclaimerImages", content, customHeaders, cancellationToken);
        }
    }
}
