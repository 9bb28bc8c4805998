/*
 * Carries only a Redis connection string under the JSON key "connectionString"; unlike
 * RedisConfiguration, it has no status property.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class RedisUpdateConfiguration
    {
        public RedisUpdateConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RedisUpdateConfiguration class.
        /// </summary>
        public RedisUpdateConfiguration(string connectionString = default(string))
        {
            // Omitting the argument leaves the connection string null, which is then what gets
            // serialized.
            ConnectionString = connectionString;
        }

        [JsonProperty(PropertyName = "connectionString")]
        public string ConnectionString { get; set; }
    }
}
