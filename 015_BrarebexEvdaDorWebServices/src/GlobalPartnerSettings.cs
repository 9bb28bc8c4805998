using System;

using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The settings that apply to every partner that has no settings of its own.
    /// </summary>
    [Serializable]
    public class GlobalPartnerSettings
    {
        public GlobalPartnerSettings(CryptographicTechnologyPreference preferredTechnology, string inboundContentFilterSet, string outboundContentFilterSet, UrlProtectionSettings urlProtection)
        {
            PreferredTechnology = preferredTechnology;
            InboundContentFilterSet = inboundContentFilterSet;
            OutboundContentFilterSet = outboundContentFilterSet;
            UrlProtection = urlProtection ?? new UrlProtectionSettings();
        }

        public CryptographicTechnologyPreference PreferredTechnology { get; set; }

        /// <summary>
        /// Gets or sets the name of the content filter set for mails from partners, or an empty string for the default.
        /// </summary>
        public string InboundContentFilterSet { get; set; }

        /// <summary>
        /// Gets or sets the name of the content filter set for mails to partners, or an empty string for the default.
        /// </summary>
        public string OutboundContentFilterSet { get; set; }

        public UrlProtectionSettings UrlProtection { get; set; }
    }
}
