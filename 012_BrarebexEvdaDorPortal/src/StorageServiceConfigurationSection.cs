/*
 * Reads or creates the configuration section that holds the storage location of the large files,
 * always under one fixed section name. Open only looks the section up through the configuration
 * manager. Create builds an empty section and registers it under the same name, so a caller can
 * fall back to Create when Open yields nothing.
 */
using System;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Where the Web Portal keeps the large files.
    /// </summary>
    public class StorageServiceConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Open and Create must share this name, or a section made by Create would not be found by
        /// a later Open.
        /// </summary>
        private const string ConfigurationSectionName = "portal.code.storageservice";

        [ConfigurationProperty("storage")]
        public StorageLocationConfigurationElement Storage => (StorageLocationConfigurationElement)base["storage"];

        public static StorageServiceConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<StorageServiceConfigurationSection>(ConfigurationSectionName);
        }

        public static StorageServiceConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new StorageServiceConfigurationSection();
            configurationManager.CreateSection(ConfigurationSectionName, section);

            return section;
        }
    }
}
