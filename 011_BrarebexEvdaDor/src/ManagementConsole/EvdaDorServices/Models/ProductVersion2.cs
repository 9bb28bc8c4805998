using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    /// <summary>
    /// Available product versions for standard and fast channel
    /// </summary>
    public partial class ProductVersion2
    {
        /// <summary>
        /// Initializes a new instance of the ProductVersion2 class.
        /// </summary>
        public ProductVersion2()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProductVersion2 class.
        /// </summary>
        /// <param name="standardChannel">Available product update for
        /// standard channel
        /// </param>
        /// <param name="fastChannel">Available product update for fast
        /// channel
        /// </param>
        public ProductVersion2(string standardChannel = default(string), string fastChannel = default(string))
        {
            // Either channel may be null when no update is available for it or the field is
            // missing from the JSON.
            StandardChannel = standardChannel;
            // Both values are kept as plain strings, with no parsing into a version type here.
            FastChannel = fastChannel;
        }

        /// <summary>
        /// Gets or sets available product update for standard channel
        /// </summary>
        [JsonProperty(PropertyName = "standardChannel")]
        public string StandardChannel { get; set; }

        /// <summary>
        /// Gets or sets available product update for fast channel
        /// </summary>
        [JsonProperty(PropertyName = "fastChannel")]
        public string FastChannel { get; set; }

    }
}
