/*
 * Holds a single nullable flag sent under the JSON key "updateADImports".
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class DefaultFieldsRequest
    {
        public DefaultFieldsRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DefaultFieldsRequest class.
        /// </summary>
        public DefaultFieldsRequest(bool? updateADImports = default(bool?))
        {
            UpdateADImports = updateADImports;
        }

        /// <summary>
        /// Can be true, false, or null when the caller never set it; null is kept distinct from an
        /// explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "updateADImports")]
        public bool? UpdateADImports { get; set; }
    }
}
