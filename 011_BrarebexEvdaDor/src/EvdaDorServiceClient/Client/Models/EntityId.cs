namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// This contains the internal ID of the new created resource
    /// </summary>
    public class EntityId
    {
        /// <summary>
        /// Initializes a new instance of the EntityId class.
        /// </summary>
        public EntityId()
        {

        }

        /// <summary>
        /// Initializes a new instance of the EntityId class.
        /// </summary>
        /// <param name="id">This contains the internal ID under which the
        /// resource is available.</param>
        public EntityId(int? id = default(int?))
        {
            // Nullable, so a response without an id deserializes to null instead of 0.
            Id = id;
        }

        /// <summary>
        /// Gets or sets this contains the internal ID under which the
        /// resource is available.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }
    }
}
