using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using System;
using System.Net.Http;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Root contract of the service client; each property exposes one group of service operations.
    /// It extends IDisposable, so callers dispose the client when done, which also ends use of
    /// every operation group it handed out.
    /// </summary>
    public interface IEvdaDorClient : System.IDisposable
    {
        /// <summary>
        /// Gets the Uri for this client.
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
        /// Gets the IAssets.
        /// </summary>
        IAssets Assets { get; }

        /// <summary>
        /// Gets the IDisclaimerImages.
        /// </summary>
        IDisclaimerImages DisclaimerImages { get; }

        /// <summary>
        /// Gets the IDisclaimerRules.
        /// </summary>
        IDisclaimerRules DisclaimerRules { get; }

        /// <summary>
        /// Gets the IDisclaimerTemplates.
        /// </summary>
        IDisclaimerTemplates DisclaimerTemplates { get; }

        /// <summary>
        /// Gets the IDkimKeysConfiguration.
        /// </summary>
        IDkimKeysConfiguration DkimKeysConfiguration { get; }

        /// <summary>
        /// Gets the IDnsConfigurationOperations.
        /// </summary>
        IDnsConfigurationOperations DnsConfiguration { get; }

        /// <summary>
        /// Gets the IDnsMonitoringApi.
        /// </summary>
        IDnsMonitoringApi DnsMonitoringApi { get; }

        /// <summary>
        /// Gets the IPeople.
        /// </summary>
        IPeople People { get; }

        /// <summary>
        /// Gets the IRedis.
        /// </summary>
        IRedis Redis { get; }

        /// <summary>
        /// Gets the ITroubleshooting.
        /// </summary>
        ITroubleshooting Troubleshooting { get; }

        /// <summary>
        /// Gets the IUserCustomFields.
        /// </summary>
        IUserCustomFields UserCustomFields { get; }

    }
}
