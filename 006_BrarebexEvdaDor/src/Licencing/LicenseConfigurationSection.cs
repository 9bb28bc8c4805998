/*
 * Configuration section that wraps the single license element under a fixed section name, with
 * helpers that either read an existing section or register a new empty one through
 * IConfigurationManager.
 */
using System;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Licencing
{
    public class LicenseConfigurationSection : ConfigurationSection
    {
        public const string ConfigurationSectionName = "brarebex.evdador.licensing";

        [ConfigurationProperty("license")]
        public LicenseConfigurationElement License => (LicenseConfigurationElement)this["license"];

        public static LicenseConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            // Can yield null when no section exists, which is why LicenseService falls back to
            // Create.
            return configurationManager.GetSection<LicenseConfigurationSection>(ConfigurationSectionName);
        }

        public static LicenseConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var result = new LicenseConfigurationSection();

            // Registers the new section under the same name that Open reads.
            configurationManager.CreateSection(ConfigurationSectionName, result);

            return result;
        }
    }
}
