using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Configuration of the private key store.
    /// </summary>
    public class PrivateKeyStoreConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Key under which the section is read and created; Open and Create must use the same name.
        /// </summary>
        private const string SectionName = "brarebex.evdador.security.cryptography.privatekeystore";

        /// <summary>
        /// Algorithms configured for inbound encryption.
        /// </summary>
        [ConfigurationProperty("inboundEncryptionAlgorithms")]
        public InboundEncryptionAlgorithmsConfigurationElement InboundEncryptionAlgorithms => (InboundEncryptionAlgorithmsConfigurationElement)this["inboundEncryptionAlgorithms"];

        /// <summary>
        /// Attempts to open the configuration file as a <see cref="PrivateKeyStoreConfigurationSection"/>.
        /// </summary>
        /// <param name="configurationManager">The configuration manager to use.</param>
        /// <returns>Returns the configuration section if it exists, otherwise null.</returns>
        public static PrivateKeyStoreConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
                throw new System.ArgumentNullException(nameof(configurationManager));

            // Returns null when the section is absent; callers fall back to Create.
            return configurationManager.GetSection<PrivateKeyStoreConfigurationSection>(SectionName);
        }

        /// <summary>
        /// Creates a new configuration section.
        /// </summary>
        /// <param name="configurationManager">The configuration manager to use.</param>
        /// <returns>Returns the configuration section with a values already set.</returns>
        public static PrivateKeyStoreConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
                throw new System.ArgumentNullException(nameof(configurationManager));

            var section = new PrivateKeyStoreConfigurationSection();

            // The section is registered before it is returned, so the caller receives the instance
            // held by the configuration manager.
            configurationManager.CreateSection(SectionName, section);

            return section;
        }
    }
}
