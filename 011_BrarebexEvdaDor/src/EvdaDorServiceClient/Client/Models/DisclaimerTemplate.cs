namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// This represents a minimal disclaimer template which contains
    /// user facing text.
    /// </summary>
    public class DisclaimerTemplate
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerTemplate class.
        /// </summary>
        public DisclaimerTemplate()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerTemplate class.
        /// </summary>
        /// <param name="name">This is the display name used to identify
        /// this disclaimer template.</param>
        /// <param name="htmlContent">This is the user facing text which
        /// is used as an HTML disclaimer.</param>
        /// <param name="plainTextContent">This is the user facing text
        /// which is used as a plain text disclaimer.</param>
        public DisclaimerTemplate(string name = null, string htmlContent = null, string plainTextContent = null)
        {
            // The minimal create shape, without Id, timestamps or draft state, which the service
            // reports via DisclaimerTemplateInfo.
            Name = name;
            // Both content variants are optional here; empty values may lead the service to mark
            // the template as a draft.
            HtmlContent = htmlContent;
            PlainTextContent = plainTextContent;

        }

        /// <summary>
        /// Gets or sets this is the display name used to identify this
        /// disclaimer template.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets this is the user facing text which is used as an
        /// HTML disclaimer.
        /// </summary>
        [JsonProperty(PropertyName = "htmlContent")]
        public string HtmlContent { get; set; }

        /// <summary>
        /// Gets or sets this is the user facing text which is used as a
        /// plain text disclaimer.
        /// </summary>
        [JsonProperty(PropertyName = "plainTextContent")]
        public string PlainTextContent { get; set; }
    }
}
