/*
 * Groups a DKIM setting's enabled flag, name and domain into one JSON model; OwnedDomain embeds it
 * under the "dkim" key, so it is serialized inline as part of a domain object.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class DkimConfiguration
    {
        public DkimConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DkimConfiguration class.
        /// </summary>
        public DkimConfiguration(bool? isEnabled = default(bool?), string name = default(string), string domain = default(string))
        {
            IsEnabled = isEnabled;
            Name = name;
            Domain = domain;
        }

        /// <summary>
        /// Nullable, so null means the flag was absent, which is distinct from an explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "isEnabled")]
        public bool? IsEnabled { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }
    }
}
