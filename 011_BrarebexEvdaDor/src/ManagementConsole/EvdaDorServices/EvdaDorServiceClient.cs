namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices
{
    using Brarebex.EvdaDor.EvdaDorServiceClient.Client;
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The client of the EvdaDor services' web API (the URL safeguard operations).
    /// </summary>
    public partial interface IEvdaDorServiceClient : System.IDisposable
    {
        /// <summary>
        /// The base URI of the service.
        /// </summary>
        System.Uri BaseUri { get; set; }

        /// <summary>
        /// Gets json serialization settings.
        /// </summary>
        JsonSerializerSettings SerializationSettings { get; }

        /// <summary>
        /// Gets json deserialization settings.
        /// </summary>
        JsonSerializerSettings DeserializationSettings { get; }

        /// <summary>
        /// Subscription credentials which uniquely identify client subscription.
        /// </summary>
        ServiceClientCredentials Credentials { get; }

        /// <summary>
        /// Gets the IUrlSafeguard.
        /// </summary>
        IUrlSafeguard UrlSafeguard { get; }
    }

    /// <summary>
    /// The client of the EvdaDor services' web API. Every operation sends one request to
    /// api/&lt;operation group&gt;/... below <see cref="BaseUri"/> (see README).
    /// </summary>
    public partial class EvdaDorServiceClient : ServiceClient<EvdaDorServiceClient>, IEvdaDorServiceClient
    {
        /// <summary>
        /// The base URI of the service.
        /// </summary>
        public System.Uri BaseUri { get; set; }

        /// <summary>
        /// Gets or sets json serialization settings.
        /// </summary>
        public JsonSerializerSettings SerializationSettings { get; private set; }

        /// <summary>
        /// Gets or sets json deserialization settings.
        /// </summary>
        public JsonSerializerSettings DeserializationSettings { get; private set; }

        /// <summary>
        /// Subscription credentials which uniquely identify client subscription.
        /// </summary>
        public ServiceClientCredentials Credentials { get; private set; }

        public virtual IUrlSafeguard UrlSafeguard { get; private set; }

        /// <summary>
        /// Initializes a new instance of the EvdaDorServiceClient class.
        /// </summary>
        /// <param name='credentials'>
        /// Subscription credentials which uniquely identify client subscription.
        /// </param>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client pipeline.
        /// </param>
        public EvdaDorServiceClient(ServiceClientCredentials credentials, params DelegatingHandler[] handlers)
            : base(handlers)
        {
            UrlSafeguard = new UrlSafeguard(this);
            BaseUri = new System.Uri("http://localhost");
            SerializationSettings = HttpOperations.CreateSerializationSettings();
            DeserializationSettings = HttpOperations.CreateDeserializationSettings();
            Credentials = credentials;
            Credentials?.InitializeServiceClient(this);
        }

        /// <summary>
        /// Sends one request of an operation group (see <see cref="HttpOperations"/>).
        /// </summary>
        internal Task<HttpOperationResponse<T>> SendAsync<T>(HttpMethod method, string path, object body, Dictionary<string, List<string>> customHeaders, CancellationToken cancellationToken)
        {
            return HttpOperations.SendAsync<T>(HttpClient, Credentials, BaseUri, SerializationSettings, DeserializationSettings, method, path, body, customHeaders, cancellationToken);
        }
    }
}
