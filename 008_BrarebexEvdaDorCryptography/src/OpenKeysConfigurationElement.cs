using System.Configuration;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Contains OpenKeys specific properties.
    /// </summary>
    [UsedImplicitly]
    public class OpenKeysConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets a value indicating whether the OpenKeys DNS record lookup service should be used or 
        /// the organizations own Active Directory should be queried for lookup.
        /// </summary>
        [ConfigurationProperty("useOpenKeysLookup", DefaultValue = false)]
        public bool UseOpenKeysLookup
        {
            // The cast is safe because the default value declared on the attribute makes the entry
            // a bool even when the attribute is absent.
            get { return (bool)this["useOpenKeysLookup"]; }
            set { this["useOpenKeysLookup"] = value; }
        }

        /// <summary>
        /// Gets or sets the lookup URL that should be used for retrieving validating that all domains accepted by the server are accepted due to DANE in OpenKeys.
        /// </summary>
        /// <remarks>
        /// The URL consist of 2 placeholders: The 1st ({0}) is the port that should be used for SMTP servers ("25", "465" or "587"). The 2nd ({1}) is the domain of the 
        /// organization. The example URL 'https://api.openkeys.de/api/certificate/{0}/{1}/' will be transformed to 'https://api.openkeys.de/api/certificate/25/domain.example/' for 
        /// the port 25 and the domain domain.example.
        /// </remarks>
        [ConfigurationProperty("lookupUrlFormat", DefaultValue = "https://api.openkeys.de/api/certificate/{0}/{1}/")]
        public string LookupUrlFormat
        {
            // When the attribute is absent from the configuration, the declared default with its
            // {0} port and {1} domain placeholders is returned.
            get { return (string)this["lookupUrlFormat"]; }
            set { this["lookupUrlFormat"] = value; }
        }

        /// <summary>
        /// Gets or sets the API endpoint for publishing new CSRs for valid domains of the corrensponding organization.
        /// </summary>
        /// <value>The publish URL.</value>
        [ConfigurationProperty("publishUrl", DefaultValue = "https://api.openkeys.de/api/certificate/publish")]
        public string PublishUrl
        {
            // An absent attribute returns the declared default publish endpoint.
            get { return (string)this["publishUrl"]; }
            set { this["publishUrl"] = value; }
        }
    }
}
