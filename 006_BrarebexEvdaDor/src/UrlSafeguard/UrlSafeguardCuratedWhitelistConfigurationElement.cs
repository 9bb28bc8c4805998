/*
 * Exposes one configuration attribute, isEnabled, which reads as true when the attribute is
 * absent.
 */
using System.Configuration;

#nullable enable

namespace Brarebex.EvdaDor.UrlSafeguard
{
    public class UrlSafeguardCuratedWhitelistConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("isEnabled", DefaultValue = true)]
        public bool IsEnabled
        {
            get => (bool)this["isEnabled"];
            set => this["isEnabled"] = value;
        }
    }
}
