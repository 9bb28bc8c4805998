using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Contains OpenKeys specific properties.
    /// </summary>
    [Serializable]
    public class OpenKeysConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating whether the OpenKeys DNS record lookup service should be used or 
        /// the organizations own Active Directory should be queried for lookup.
        /// </summary>
        public bool UseOpenKeysLookup { get; set; }

        /// <summary>
        /// Gets or sets the lookup URL that should be used for retrieving validating that all domains accepted by the server are accepted due to DANE in OpenKeys.
        /// </summary>
        /// <remarks>
        /// The URL consist of 2 placeholders: The 1st ({0}) is the port that should be used for SMTP servers ("25", "465" or "587"). The 2nd ({1}) is the domain of the 
        /// organization. The example URL 'https://api.openkeys.de/api/certificate/{0}/{1}/' will be transformed to 'https://api.openkeys.de/api/certificate/25/domain.example/' for 
        /// the port 25 and the domain domain.example.
        /// </remarks>
        public string LookupUrlFormat { get; set; }

        /// <summary>
        /// Gets or sets the API endpoint for publishing new CSRs for valid domains of the corrensponding organization.
        /// </summary>
        /// <value>The publish URL.</value>
        public string PublishUrl { get; set; }


        /// <summary>
        /// Creates a new instance of the <see cref="OpenKeysConfiguration"/> class.
        /// </summary>
        /// <param name="useOpenKeysLookup">Indicates whether or not to use the OpenKeys lookup facility.</param>
        /// <param name="lookupUrlFormat">The URL to fetch the DNS records for a domain.</param>
        /// <param name="publishUrl">The API endpoint for publishing new CSRs for valid domains of the corrensponding organization.</param>
        public OpenKeysConfiguration(bool useOpenKeysLookup, string lookupUrlFormat, string publishUrl)
        {
            // Both URLs are required even when the lookup is turned off, so a disabled
            // configuration still carries valid endpoints.
            UseOpenKeysLookup = useOpenKeysLookup;
            // The format must keep the {0} port and {1} domain placeholders; for example, port 465
            // and domain domain.example fill a template as .../certificate/465/domain.example/.
            LookupUrlFormat = lookupUrlFormat ?? throw new ArgumentNullException(nameof(lookupUrlFormat));
            // A null publish URL is rejected at once, so every instance always holds both
            // endpoints.
            PublishUrl = publishUrl ?? throw new ArgumentNullException(nameof(publishUrl));
        }
    }
}
