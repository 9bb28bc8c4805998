/*
 * Pairs a custom user field's name and default value with a nullable integer id under the JSON key
 * "id". It repeats CustomUserField's properties rather than inheriting from it, so one type cannot
 * be passed where the other is expected.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class IdentifiableCustomUserField
    {
        public IdentifiableCustomUserField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the IdentifiableCustomUserField
        /// class.
        /// </summary>
        public IdentifiableCustomUserField(int? id = default(int?), string name = default(string), string defaultValue = default(string))
        {
            Id = id;
            Name = name;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Null when no id is given.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "defaultValue")]
        public string DefaultValue { get; set; }
    }
}
