namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// The new name of a disclaimer image.
    /// </summary>
    public class DisclaimerImageName
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerImageName class.
        /// </summary>
        public DisclaimerImageName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerImageName class.
        /// </summary>
        /// <param name="name">The name of the disclaimer image.</param>
        public DisclaimerImageName(string name = null)
        {
            Name = name;
        }

        /// <summary>
        /// Gets or sets the name of the disclaimer image.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
