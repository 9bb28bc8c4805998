/*
 * Holds a custom user field's name and default value as a JSON model. Newtonsoft.Json maps each
 * property to the camelCase key in its JsonProperty attribute, and the parameterless constructor
 * lets the deserializer create an empty instance before it sets properties.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class CustomUserField
    {
        public CustomUserField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CustomUserField class.
        /// </summary>
        public CustomUserField(string name = default(string), string defaultValue = default(string))
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "defaultValue")]
        public string DefaultValue { get; set; }
    }
}
