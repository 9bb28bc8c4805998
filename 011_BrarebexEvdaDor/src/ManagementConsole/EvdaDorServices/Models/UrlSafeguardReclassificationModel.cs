using Newtonsoft.Json;
using Microsoft.Rest;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    /// <summary>
    /// Contains data sent to the Url Safeguard to reclassify an URL
    /// </summary>
    public partial class UrlSafeguardReclassificationModel
    {
        /// <summary>
        /// Initializes a new instance of the UrlSafeguardReclassificationModel
        /// class.
        /// </summary>
        public UrlSafeguardReclassificationModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the UrlSafeguardReclassificationModel
        /// class.
        /// </summary>
        /// <param name="url">The URL that is to be re-classified.</param>
        /// <param name="category">The new category for the given URL.</param>
        public UrlSafeguardReclassificationModel(string url, UrlSafeguardCategory category)
        {
            // Nothing is checked at construction time. A null URL is only caught when Validate is
            // called.
            Url = url;
            // Category is a non-nullable enum, so a model built with the parameterless constructor
            // carries the enum's default value rather than null.
            Category = category;
        }

        /// <summary>
        /// Gets or sets the URL that is to be re-classified.
        /// </summary>
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the new category for the given URL. Possible
        /// values include: 'None', 'Spam', 'PhishingOrFraud', 'Malware'
        /// </summary>
        [JsonProperty(PropertyName = "category")]
        public UrlSafeguardCategory Category { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // Only the URL is checked. Category always holds some enum value, so it needs no null
            // check.
            if (Url == null)
            {
                // The second argument names the JSON-facing property, so the error reports which
                // field was missing.
                throw new ValidationException(ValidationRules.CannotBeNull, "Url");
            }
        }
    }
}
