namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// This represents a disclaimer template that contains user
    /// facing text.
    /// </summary>
    public class DisclaimerTemplateInfo
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerTemplateInfo class.
        /// </summary>
        public DisclaimerTemplateInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerTemplateInfo class.
        /// </summary>
        /// <param name="created">The creation timestamp of this
        /// disclaimer template.</param>
        /// <param name="lastModified">The timestamp of the last change of
        /// this disclaimer template.</param>
        /// <param name="isDraft">If true, the disclaimer template
        /// contains errors and is not operational.</param>
        /// <param name="id">This is an internal ID used to identify this
        /// disclaimer template.</param>
        /// <param name="name">This is the display name used to identify
        /// this disclaimer template.</param>
        /// <param name="htmlContent">This is the user facing text which
        /// is used as an HTML disclaimer.</param>
        /// <param name="plainTextContent">This is the user facing text
        /// which is used as a plain text disclaimer.</param>
        public DisclaimerTemplateInfo(System.DateTime? created = default(System.DateTime?), System.DateTime? lastModified = default(System.DateTime?), bool? isDraft = default(bool?), int? id = default(int?), string name = null, string htmlContent = null, string plainTextContent = null)
        {
            // Created and LastModified are set by the service. Nothing in this class keeps
            // LastModified at or after Created.
            Created = created;
            LastModified = lastModified;
            // Null means the service did not report the draft state; it is not the same as false.
            IsDraft = isDraft;
            // This is the id that a disclaimer rule's TemplateId refers to.
            Id = id;
            Name = name;
            // HTML and plain text are kept as separate strings, one per disclaimer variant.
            HtmlContent = htmlContent;
            PlainTextContent = plainTextContent;

        }

        /// <summary>
        /// Gets or sets the creation timestamp of this disclaimer
        /// template.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public System.DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the last change of this
        /// disclaimer template.
        /// </summary>
        [JsonProperty(PropertyName = "lastModified")]
        public System.DateTime? LastModified { get; set; }

        /// <summary>
        /// Gets or sets if true, the disclaimer template contains errors
        /// and is not operational.
        /// </summary>
        [JsonProperty(PropertyName = "isDraft")]
        public bool? IsDraft { get; set; }

        /// <summary>
        /// Gets or sets this is an internal ID used to identify this
        /// disclaimer template.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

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
