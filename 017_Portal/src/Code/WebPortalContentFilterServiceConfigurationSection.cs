/*
 * Configuration section holding default user settings and owned domains for the portal's content
 * filter service, registered under one fixed section name. Open reads the existing section through
 * the configuration manager. Create builds a new empty section and registers it under that name.
 * Both reject a null manager.
 */
using System;
using System.Configuration;
using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;

namespace Portal.Code
{
    [UsedImplicitly]
    public sealed class WebPortalContentFilterServiceConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Shared by Open and Create, so Open reads under the same name Create registers.
        /// </summary>
        private const string ConfigurationSectionName = "portal.code.webportalcontentfilterserviceconfiguration";

        /// <summary>
        /// Read-only here, unlike OwnedDomains, which can also be replaced as a whole.
        /// </summary>
        [ConfigurationProperty("defaultUserSettings")]
        public DefaultUserSettingsConfigurationElement DefaultUserSettings => (DefaultUserSettingsConfigurationElement)this["defaultUserSettings"];

        [ConfigurationProperty("ownedDomains")]
        public OwnedDomainElementCollection OwnedDomains
        {
            get => (OwnedDomainElementCollection)this["ownedDomains"];
            set => this["ownedDomains"] = value;
        }

        public static WebPortalContentFilterServiceConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<WebPortalContentFilterServiceConfigurationSection>(ConfigurationSectionName);
        }

        public static WebPortalContentFilterServiceConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new WebPortalContentFilterServiceConfigurationSection();
            
            configurationManager.CreateSection(ConfigurationSectionName, section);

            return section;
        }
    }
}
