namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Configuration;

    using Brarebex.Configuration;
    using Brarebex.EvdaDor.Configuration;

    /// <summary>
    /// Configuration section for the intranet services.
    /// </summary>
    public class IntranetServicesConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Key under which this section is stored. Open and Create both use it, so changing it
        /// leaves sections saved under the old name out of reach of this class.
        /// </summary>
        private const string ConfigurationSectionName = "brarebex.evdador.intranetservices";

        /// <summary>
        /// Gets the a collection of configured directory synchronizations.
        /// </summary>
        [ConfigurationProperty("addressSynchronizations")]
        public AddressSynchronizationConfigurationElementCollection AddressSynchronizations => (AddressSynchronizationConfigurationElementCollection)this["addressSynchronizations"];

        /// <summary>
        /// Gets the default user settings for new users.
        /// </summary>
        [ConfigurationProperty("defaultUserSettings")]
        public DefaultUserSettingsConfigurationElement DefaultUserSettings => (DefaultUserSettingsConfigurationElement)this["defaultUserSettings"];

        /// <summary>
        /// Gets the automatic enrollment.
        /// </summary>
        /// <value>The automatic enrollment.</value>
        [ConfigurationProperty("autoEnrollment")]
        public AutoEnrollmentConfigurationElement AutoEnrollment => (AutoEnrollmentConfigurationElement)this["autoEnrollment"];

        /// <summary>
        /// Gets the role connections.
        /// </summary>
        [ConfigurationProperty("roleConnections")]
        public RoleConnectionElementCollection RoleConnections => (RoleConnectionElementCollection)this["roleConnections"];

        /// <summary>
        /// Opens the <see cref="IntranetServicesConfigurationSection"/>.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <returns>An instance of the <see cref="IntranetServicesConfigurationSection"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="configurationManager"/> is <see langword="null" />.</exception>
        public static IntranetServicesConfigurationSection Open(IConfigurationManager configurationManager)
        {
            // Checked first so a missing manager fails with an ArgumentNullException that names
            // the parameter, not a NullReferenceException in the call below.
            if (configurationManager == null)
            {
                throw new System.ArgumentNullException(nameof(configurationManager));
            }

            // The child elements of the returned section carry the values loaded under this name,
            // or their declared defaults where nothing was stored.
            return configurationManager.GetSection<IntranetServicesConfigurationSection>(ConfigurationSectionName);
        }

        /// <summary>
        /// Creates a new version of <see cref="IntranetServicesConfigurationSection"/> in the configurationManager.
        /// Any existing version is overwritten.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <returns>An instance of the <see cref="IntranetServicesConfigurationSection"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="configurationManager"/> is <see langword="null" />.</exception>
        public static IntranetServicesConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new System.ArgumentNullException(nameof(configurationManager));
            }

            // A new section starts with every child element and collection at its defaults, so
            // nothing from a previously stored section carries over.
            var configurationSection = new IntranetServicesConfigurationSection();
            configurationManager.CreateSection(ConfigurationSectionName, configurationSection);
            return configurationSection;
        }
    }
}
