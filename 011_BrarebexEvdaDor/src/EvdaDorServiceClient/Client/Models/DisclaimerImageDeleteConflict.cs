namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The image can not be deleted as it is still in use.
    /// </summary>
    public class DisclaimerImageDeleteConflict
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerImageDeleteConflict
        /// class.
        /// </summary>
        public DisclaimerImageDeleteConflict()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerImageDeleteConflict
        /// class.
        /// </summary>
        /// <param name="affectedTemplates">The templates that use the
        /// image that should be deleted.</param>
        public DisclaimerImageDeleteConflict(System.Collections.Generic.IList<DisclaimerTemplateInfo> affectedTemplates = default(System.Collections.Generic.IList<DisclaimerTemplateInfo>))
        {
            // Lists every template that still uses the image, so the caller knows which ones to
            // change before deleting it again.
            AffectedTemplates = affectedTemplates;
        }

        /// <summary>
        /// Gets or sets the templates that use the image that should
        /// be deleted.
        /// </summary>
        [JsonProperty(PropertyName = "affectedTemplates")]
        public System.Collections.Generic.IList<DisclaimerTemplateInfo> AffectedTemplates { get; set; }

    }
}
