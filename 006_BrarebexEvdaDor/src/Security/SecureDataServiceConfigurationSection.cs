using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Configuration of the secure data service: the encryption password.
    /// </summary>
    public sealed class SecureDataServiceConfigurationSection : ConfigurationSection
    {
        public const string ConfigurationSectionName = "brarebex.evdador.security.securedataservice";

        [ConfigurationProperty("encryptionSettings")]
        public SecureDataEncryptionSettingsConfigurationElement EncryptionSettings => (SecureDataEncryptionSettingsConfigurationElement)this["encryptionSettings"];

        /// <summary>
        /// Returns the stored section, or null if there is none.
        /// </summary>
        public static SecureDataServiceConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<SecureDataServiceConfigurationSection>(ConfigurationSectionName);
        }

        /// <summary>
        /// Adds a new section without a password to the configuration and returns it.
        /// </summary>
        public static SecureDataServiceConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var result = new SecureDataServiceConfigurationSection();

            configurationManager.CreateSection(ConfigurationSectionName, result);

            return result;
        }
    }

    /// <summary>
    /// The encryption password data is protected with.
    /// </summary>
    public sealed class SecureDataEncryptionSettingsConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("password")]
        public string Password
        {
            get => (string)this["password"];
            set => this["password"] = value;
        }
    }
}
