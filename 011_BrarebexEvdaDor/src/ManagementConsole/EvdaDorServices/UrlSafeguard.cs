namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices
{
    using Microsoft.Rest;
    using Models;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// UrlSafeguard operations.
    /// </summary>
    public partial interface IUrlSafeguard
    {
        /// <summary>
        /// The method is used to change the classification of a certain URL.
        /// </summary>
        Task<HttpOperationResponse<object>> ReclassifyWithHttpMessagesAsync(UrlSafeguardReclassificationModel model, string apiVersion, Dictionary<string, List<string>> customHeaders = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }

    /// <summary>
    /// UrlSafeguard operations: api/urlSafeguard.
    /// </summary>
    public partial class UrlSafeguard : IServiceOperations<EvdaDorServiceClient>, IUrlSafeguard
    {
        /// <summary>
        /// Initializes a new instance of the UrlSafeguard class.
        /// </summary>
        public UrlSafeguard(EvdaDorServiceClient client)
        {
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorServiceClient
        /// </summary>
        public EvdaDorServiceClient Client { get; private set; }

        /// <inheritdoc />
        /// <exception cref="ValidationException">
        /// Thrown when the model is not valid
        /// </exception>
        public Task<HttpOperationResponse<object>> ReclassifyWithHttpMessagesAsync(UrlSafeguardReclassificationModel model, string apiVersion, Dictionary<string, List<string>> customHeaders = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            model?.Validate();
            return Client.SendAsync<object>(HttpMethod.Post, "api/urlSafeguard/reclassify?api-version=" + System.Uri.EscapeDataString(apiVersion), model, customHeaders, cancellationToken);
        }
    }
}
