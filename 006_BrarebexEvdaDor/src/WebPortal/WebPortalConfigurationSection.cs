using System.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The base class of the sections that hold the settings of the web portal: where it is
    /// reached and which of its features are enabled. The roles derive their own section from it.
    /// </summary>
    public abstract class WebPortalConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the addresses of the web portal and the secret shared with the gateway roles.
        /// </summary>
        [ConfigurationProperty("server")]
        public WebPortalServerConfigurationElement Server => (WebPortalServerConfigurationElement)this["server"];

        /// <summary>
        /// Gets the features of the web portal.
        /// </summary>
        [ConfigurationProperty("features")]
        public WebPortalFeaturesConfigurationElement Features => (WebPortalFeaturesConfigurationElement)this["features"];
    }
}
