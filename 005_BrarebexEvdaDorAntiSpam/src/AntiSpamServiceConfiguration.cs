using System;
using JetBrains.Annotations;
using Brarebex.Configuration;
using Brarebex.EvdaDor.ProxySystem;
using System.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// Configuration section read from the element named by ConfigurationSectionName; its three
    /// child elements fall back to their declared defaults when absent from the file.
    /// </summary>
    public class AntiSpamServiceConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Open and Create both use this name, so renaming it detaches existing configuration files
        /// from this section.
        /// </summary>
        private const string ConfigurationSectionName = "brarebex.evdador.antispamservice";

        /// <summary>
        ///     Gets or sets a reference to the proxy's configuration.
        /// </summary>
        public ProxyConfigurationSection ProxyConfiguration { get; internal set; }

        /// <summary>
        ///     Gets the settings used for message tracking.
        /// </summary>
        [ConfigurationProperty("messageTracking")]
        public MessageTrackConfigurationElement MessageTracking
        {
            get { return (MessageTrackConfigurationElement)base["messageTracking"]; }
        }

        /// <summary>
        ///     Gets a set of mail notification related configurations.
        /// </summary>
        [ConfigurationProperty("mailNotifications")]
        public MailNotificationConfigurationElement MailNotifications
        {
            get { return (MailNotificationConfigurationElement)base["mailNotifications"]; }
        }

        /// <summary>
        ///     Gets a set of mail gateway header configurations.
        /// </summary>
        [ConfigurationProperty("mailGatewayHeaders")]
        public MailGatewayHeadersConfigurationElement MailGatewayHeaders
        {
            get { return (MailGatewayHeadersConfigurationElement)base["mailGatewayHeaders"]; }
        }

        /// <summary>
        ///     Loads the AntiSpamServiceConfiguration from the configuration file.
        /// </summary>
        /// <param name="configurationManager">The configuration manager</param>
        /// <returns>An AntiSpamServiceConfiguration object if the configuration section exists, otherwise null.</returns>
        public static AntiSpamServiceConfiguration Open(IConfigurationManager configurationManager)
        {
            // Checked eagerly so a null manager fails here rather than inside the lookup.
            if (configurationManager == null) throw new ArgumentNullException(nameof(configurationManager));
            // Returns null when the section is missing, so callers must handle that case.
            return configurationManager.GetSection<AntiSpamServiceConfiguration>(ConfigurationSectionName);
        }

        /// <summary>
        ///     Creates new Antispam configuration.
        /// </summary>
        /// <param name="configurationManager">The Configuration Manager</param>
        /// <returns>An AntispamServiceConfiguration object</returns>
        public static AntiSpamServiceConfiguration Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null) throw new ArgumentNullException(nameof(configurationManager));

            // A fresh instance carries only the declared defaults until properties are set.
            var sectionInstance = new AntiSpamServiceConfiguration();
            // The returned instance is the one registered, so later changes to it affect the
            // created section.
            configurationManager.CreateSection(ConfigurationSectionName, sectionInstance);
            return sectionInstance;
        }
    }
}
