using System;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents a DigiCert Product that can be used to
    /// issue a certificate.
    /// </summary>
    [Serializable]
    public class DigiCertProduct
    {
        /// <summary>
        /// Gets or sets the id of the product
        /// </summary>
        /// <remarks>
        /// In the JSON version of this object, DigiCert uses "name_id" instead of "id".
        /// </remarks>
        [JsonProperty("name_id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the product
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the product, like single domain certificates etc.
        /// </summary>
        public string Type { get; set; }
    }
}
