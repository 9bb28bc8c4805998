using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a product identifier registered at DigiCert.
    /// </summary>
    public class DigiCertProduct
    {
        /// <summary>
        /// Gets the product identifier.
        /// </summary>
        /// <remarks>
        /// In the JSON version of this object, DigiCert uses "name_id" instead of "id".
        /// </remarks>
        [JsonProperty("name_id")]
        public string Id { get; }

        /// <summary>
        /// Gets the product display name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the product type.
        /// </summary>
        /// <remarks>
        /// DigiCert products belong to a type, like single domain certificates etc.
        /// </remarks>
        public string Type { get; }


        /// <summary>
        /// Creates a new instance of the <see cref="DigiCertProduct"/> class.
        /// </summary>
        /// <param name="id">The product identifier.</param>
        /// <param name="name">The product display name.</param>
        /// <param name="type">The product type.</param>
        public DigiCertProduct(string id, string name, string type)
        {
            // The identifier comes from the JSON "name_id" field through the attribute on Id, so
            // renaming the property or dropping the attribute would leave it unfilled when read
            // from JSON.
            Id = id;
            Name = name;
            Type = type;
        }
    }
}
