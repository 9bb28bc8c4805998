namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an e-mail address with an optional display name.
    /// </summary>
    public class EmailAddressWithDisplayName
    {
        /// <summary>
        /// Initializes a new instance of the EmailAddressWithDisplayName
        /// class.
        /// </summary>
        public EmailAddressWithDisplayName()
        {
        }

        /// <summary>
        /// Initializes a new instance of the EmailAddressWithDisplayName
        /// class.
        /// </summary>
        /// <param name="displayName">This is the optional display name of
        /// this entry</param>
        /// <param name="mailAddress">This is the mail address of this
        /// entry</param>
        public EmailAddressWithDisplayName(string displayName = null, string mailAddress = null)
        {
            // The display name may be null; only the mail address identifies the entry.
            DisplayName = displayName;
            MailAddress = mailAddress;
        }

        /// <summary>
        /// Gets or sets this is the optional display name of this entry
        /// </summary>
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets this is the mail address of this entry
        /// </summary>
        [JsonProperty(PropertyName = "mailAddress")]
        public string MailAddress { get; set; }
    }
}
