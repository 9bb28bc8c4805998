using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    /// <summary>
    /// Data regarding an TEXT lookup.
    /// </summary>
    public partial class DnsTextEntryModel
    {
        /// <summary>
        /// Initializes a new instance of the DnsTextEntryModel class.
        /// </summary>
        public DnsTextEntryModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DnsTextEntryModel class.
        /// </summary>
        /// <param name="lines">The text lines
        /// </param>
        public DnsTextEntryModel(string lines = default(string))
        {
            // Lines is one string, not a list, so several text lines arrive already joined in the
            // form the service sends.
            Lines = lines;
        }

        /// <summary>
        /// Gets or sets the text lines
        /// </summary>
        [JsonProperty(PropertyName = "lines")]
        public string Lines { get; set; }

    }
}
