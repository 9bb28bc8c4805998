namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Microsoft.Rest;
    using Microsoft.Rest.Serialization;
    using Models;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The client of the management web API. Every operation sends one request to
    /// api/&lt;operation group&gt;/... below <see cref="BaseUri"/> (see README).
    /// </summary>
    public partial class EvdaDorClient : ServiceClient<EvdaDorClient>, IEvdaDorClient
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

        public virtual IAssets Assets { get; private set; }

        public virtual IDisclaimerImages DisclaimerImages { get; private set; }

        public virtual IDisclaimerRules DisclaimerRules { get; private set; }

        public virtual IDisclaimerTemplates DisclaimerTemplates { get; private set; }

        public virtual IDkimKeysConfiguration DkimKeysConfiguration { get; private set; }

        public virtual IDnsConfigurationOperations DnsConfiguration { get; private set; }

        public virtual IDnsMonitoringApi DnsMonitoringApi { get; private set; }

        public virtual IPeople People { get; private set; }

        public virtual IRedis Redis { get; private set; }

        public virtual ITroubleshooting Troubleshooting { get; private set; }

        public virtual IUserCustomFields UserCustomFields { get; private set; }

        /// <summary>
        /// Initializes a new instance of the EvdaDorClient class.
        /// </summary>
        /// <param name='baseUri'>
        /// Required. The base URI of the service.
        /// </param>
        /// <param name='rootHandler'>
        /// Optional. The http client handler used to handle http transport.
        /// </param>
        /// <param name='handlers'>
        /// Optional. The delegating handlers to add to the http client pipeline.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a required parameter is null
        /// </exception>
        public EvdaDorClient(System.Uri baseUri, HttpClientHandler rootHandler, params DelegatingHandler[] handlers)
            : base(rootHandler, handlers)
        {
            Initialize();
            BaseUri = baseUri ?? throw new System.ArgumentNullException("baseUri");
        }

        private void Initialize()
        {
            Assets = new Assets(this);
            DisclaimerImages = new DisclaimerImages(this);
            DisclaimerRules = new DisclaimerRules(this);
            DisclaimerTemplates = new DisclaimerTemplates(this);
            DkimKeysConfiguration = new DkimKeysConfiguration(this);
            DnsConfiguration = new DnsConfigurationOperations(this);
            DnsMonitoringApi = new DnsMonitoringApi(this);
            People = new People(this);
            Redis = new Redis(this);
            Troubleshooting = new Troubleshooting(this);
            UserCustomFields = new UserCustomFields(this);
            SerializationSettings = HttpOperations.CreateSerializationSettings();
            SerializationSettings.Converters.Add(new PolymorphicSerializeJsonConverter<DisclaimerRuleCondition>("type"));
            SerializationSettings.Converters.Add(new PolymorphicSerializeJsonConverter<DnsServerConfiguration>("type"));
            DeserializationSettings = HttpOperations.CreateDeserializationSettings();
            DeserializationSettings.Converters.Add(new PolymorphicDeserializeJsonConverter<DisclaimerRuleCondition>("type"));
            DeserializationSettings.Converters.Add(new PolymorphicDeserializeJsonConverter<DnsServerConfiguration>("type"));
        }

        /// <summary>
        /// Sends one request of an operation group (see <see cref="HttpOperations"/>).
        /// </summary>
        internal Task<HttpOperationResponse<T>> SendAsync<T>(HttpMethod method, string path, object body, Dictionary<string, List<string>> customHeaders, CancellationToken cancellationToken)
        {
            return HttpOperations.SendAsync<T>(HttpClient, null, BaseUri, SerializationSettings, DeserializationSettings, method, path, body, customHeaders, cancellationToken);
        }
    }
}
