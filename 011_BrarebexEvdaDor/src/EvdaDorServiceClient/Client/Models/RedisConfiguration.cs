/*
 * Reports a Redis connection string together with a nullable RedisServiceStatus, whose four states
 * are disabled, initializing, enabled and disabling.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class RedisConfiguration
    {
        public RedisConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RedisConfiguration class.
        /// </summary>
        public RedisConfiguration(string connectionString = default(string), RedisServiceStatus? status = default(RedisServiceStatus?))
        {
            ConnectionString = connectionString;
            Status = status;
        }

        [JsonProperty(PropertyName = "connectionString")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Null when the status key is absent; RedisUpdateConfiguration has no such property, so
        /// status is carried only in this model.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public RedisServiceStatus? Status { get; set; }
    }
}
