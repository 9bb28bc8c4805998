using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Configuration of the cryptographic environment.
    /// </summary>
    public sealed class CryptographicEnvironmentConfigurationSection : ConfigurationSection
    {
        public const string ConfigurationSectionName = "brarebex.evdador.security.cryptography.cryptographicenvironment";

        /// <summary>
        /// Whether the advanced algorithms are offered.
        /// </summary>
        [ConfigurationProperty("advancedCryptographicFeatures")]
        public AdvancedCryptographicFeaturesConfigurationElement AdvancedCryptographicFeatures => (AdvancedCryptographicFeaturesConfigurationElement)this["advancedCryptographicFeatures"];

        /// <summary>
        /// Returns the stored section, or null if there is none.
        /// </summary>
        public static CryptographicEnvironmentConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<CryptographicEnvironmentConfigurationSection>(ConfigurationSectionName);
        }

        /// <summary>
        /// Adds a new section with the default values to the configuration and returns it.
        /// </summary>
        public static CryptographicEnvironmentConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var result = new CryptographicEnvironmentConfigurationSection();

            configurationManager.CreateSection(ConfigurationSectionName, result);

            return result;
        }
    }

    /// <summary>
    /// Switches the advanced cryptographic features on; they are off when the attribute is absent.
    /// </summary>
    public sealed class AdvancedCryptographicFeaturesConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public bool AreEnabled
        {
            get => (bool)this["enabled"];
            set => this["enabled"] = value;
        }
    }
}
