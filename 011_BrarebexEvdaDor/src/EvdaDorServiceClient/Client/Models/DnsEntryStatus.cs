namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Information for a DNS entry that got checked by the DNS check of
    /// EvdaDor.
    /// </summary>
    public class DnsEntryStatus
    {
        /// <summary>
        /// Initializes a new instance of the DnsEntryStatus class.
        /// </summary>
        public DnsEntryStatus()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DnsEntryStatus class.
        /// </summary>
        /// <param name="name">Contains the name of the DNS entry.
        /// Possible values are: AuthenticationHostName, SpfEntry,
        /// PublicSigningKeyTag	</param>
        /// <param name="dnsEntry">Contains the DNS Entry which was
        /// checked.</param>
        /// <param name="status">Contains the status of the check.
        /// Possible values include: 'DnsEntryOk, 'DnsEntryError',
        /// 'DnsEntryWarning', 'DnsEntryNotFound',
        /// 'DnsEntryNotOptimized'</param>
        /// <param name="category">Shows the Category of the exchange
        /// entry. Possible values are: MandatoryInfo, RecommendedInfo,
        /// OptionalInfo This value is localized</param>
        /// <param name="type">Shows the DNS Entry type which was
        /// checked. Possible values include: 'MX', 'TXT',
        /// 'Cname'</param>
        public DnsEntryStatus(string name = null, string dnsEntry = null, DnsStatusCode? status = default(DnsStatusCode?), string category = null, DnsEntryType? type = default(DnsEntryType?))
        {
            // Name is a free string, not an enum. Category is also a localized string, so don't
            // compare it against fixed text.
            Name = name;
            DnsEntry = dnsEntry;
            // Null means no status was reported, not DnsEntryOk.
            Status = status;
            Category = category;
            // The record type the check looked at, which is MX, TXT or Cname.
            Type = type;
        }

        /// <summary>
        /// Gets or sets contains the name of the DNS entry. Possible
        /// values are: AuthenticationHostName, SpfEntry,
        /// PublicSigningKeyTag
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets contains the DNS Entry which was checked.
        /// </summary>
        [JsonProperty(PropertyName = "dnsEntry")]
        public string DnsEntry { get; set; }

        /// <summary>
        /// Gets or sets contains the status of the check. Possible
        /// values include: 'DnsEntryOk, 'DnsEntryError', 'DnsEntryWarning',
        /// 'DnsEntryNotFound', 'DnsEntryNotOptimized'
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public DnsStatusCode? Status { get; set; }

        /// <summary>
        /// Gets or sets shows the Category of the exchange entry. Possible
        /// values are: MandatoryInfo, RecommendedInfo, OptionalInfo This
        /// value is localized
        /// </summary>
        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets shows the DNS Entry type which was checked.
        /// Possible values include: 'MX', 'TXT', 'Cname'
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public DnsEntryType? Type { get; set; }
    }
}
