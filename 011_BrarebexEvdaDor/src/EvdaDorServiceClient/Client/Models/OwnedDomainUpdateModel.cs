/*
 * Carries only a tenant id under the JSON key "tenantId"; unlike OwnedDomainCreateModel it has no
 * name property.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class OwnedDomainUpdateModel
    {
        public OwnedDomainUpdateModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OwnedDomainUpdateModel class.
        /// </summary>
        public OwnedDomainUpdateModel(string tenantId = default(string))
        {
            TenantId = tenantId;
        }

        /// <summary>
        /// Left null when the constructor argument is omitted or the key is absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "tenantId")]
        public string TenantId { get; set; }
    }
}
