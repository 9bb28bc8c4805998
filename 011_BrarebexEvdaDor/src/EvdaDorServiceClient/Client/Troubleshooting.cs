/*
 * Reads and switches the detailed SMTP session logging setting through the owning EvdaDorClient,
 * both at api/troubleshooting/smtpLoggingConfiguration. A GET returns the current
 * SmtpLoggingConfiguration, and a PUT of the same model replaces it. The class holds only the
 * client reference, so the two calls have no required order.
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
    /// Troubleshooting operations.
    /// </summary>
    public partial interface ITroubleshooting
    {
        /// <summary>
        /// Gets the SMTP session logging configuration.
        /// </summary>
        Task<HttpOperationResponse<SmtpLoggingConfiguration>> GetSmtpLoggingConfigurationWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Enables or disables detailed SMTP session logging.
        /// </summary>
        Task<HttpOperationResponse> SetSmtpLoggingConfigurationWithHttpMessagesAsync(SmtpLoggingConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Troubleshooting operations: api/troubleshooting.
    /// </summary>
    public partial class Troubleshooting : IServiceOperations<EvdaDorClient>, ITroubleshooting
    {
        /// <summary>
        /// Initializes a new instance of the Troubleshooting class.
        /// </summary>
        public Troubleshooting(EvdaDorClient client)
        {
            // Held for the lifetime of this object; EvdaDorClient passes itself here when it
            // builds its operation groups.
            Client = client;
        }

        /// <summary>
        /// Gets a reference to the EvdaDorClient
        /// </summary>
        public EvdaDorClient Client { get; private set; }

        /// <inheritdoc />
        public Task<HttpOperationResponse<SmtpLoggingConfiguration>> GetSmtpLoggingConfigurationWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No body is sent; the response JSON is deserialized into SmtpLoggingConfiguration
            // with the client's DeserializationSettings.
            return Client.SendAsync<SmtpLoggingConfiguration>(HttpMethod.Get, "api/troubleshooting/smtpLoggingConfiguration", null, customHeaders, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<HttpOperationResponse> SetSmtpLoggingConfigurationWithHttpMessagesAsync(SmtpLoggingConfiguration configuration, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The configuration is the PUT body. Awaiting the object-typed send lets the result be
            // returned as the base HttpOperationResponse, dropping any response body from the
            // static type.
            return await Client.SendAsync<object>(HttpMethod.Put, "api/troubleshooting/smtpLoggingConfiguration", configuration, customHeaders, cancellationToken).ConfigureAwait(false);
        }
    }
}
