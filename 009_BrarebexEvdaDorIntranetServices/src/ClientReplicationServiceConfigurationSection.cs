/*
 * Reads and creates the client replication service's configuration section under one fixed section
 * name, and its only setting is the upgradeSettings child element. Open asks the configuration
 * manager for the existing section. Create builds an empty section, registers it under that name
 * and returns the same instance so the caller can fill it.
 */
using System;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
    public sealed class ClientReplicationServiceConfigurationSection : ConfigurationSection
    {
        #region Constants

        /// <summary>
        /// Open and Create both use this name, so they always address the same section.
        /// </summary>
        private const string ConfigurationSectionName = "brarebex.evdador.clientreplicationservice";

        #endregion Constants

        [ConfigurationProperty("upgradeSettings")]
        public ReplicationServiceUpgradeConfigurationElement UpgradeSettings
        {
            get => (ReplicationServiceUpgradeConfigurationElement)base["upgradeSettings"];
            set => base["upgradeSettings"] = value;
        }

        public static ClientReplicationServiceConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<ClientReplicationServiceConfigurationSection>(ConfigurationSectionName);
        }

        public static ClientReplicationServiceConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new ClientReplicationServiceConfigurationSection();

            configurationManager.CreateSection(ConfigurationSectionName, section);

            return section;
        }
    }
}
