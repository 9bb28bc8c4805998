/*
 * Holds a domain name and a tenant id as two strings under the JSON keys "name" and "tenantId";
 * unlike OwnedDomain, it carries no certificates, keys or DKIM data.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class OwnedDomainCreateModel
    {
        public OwnedDomainCreateModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OwnedDomainCreateModel class.
        /// </summary>
        public OwnedDomainCreateModel(string name = default(string), string tenantId = default(string))
        {
            // Either argument may be omitted and the property is then left null.
            Name = name;
            TenantId = tenantId;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "tenantId")]
        public string TenantId { get; set; }
    }
}
