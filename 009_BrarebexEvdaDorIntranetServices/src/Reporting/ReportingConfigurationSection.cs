using System;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Represents the configuration section for reporting.
    /// </summary>
    public sealed class ReportingConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The name of the configuration section in the EvdaDor config file.
        /// </summary>
        public const string ConfigurationSectionName = @"brarebex.evdador.reporting";

        /// <summary>
        /// Gets a <see cref="MessageTrackingConfigurationElement"/> containing the configuration for the message tracking in this section.
        /// </summary>
        [ConfigurationProperty("messageTracking")]
        public MessageTrackingConfigurationElement MessageTracking
        {
            get
            {
                return (MessageTrackingConfigurationElement)this["messageTracking"];
            }
        }

        /// <summary>
        /// Gets a <see cref="DatabaseCleanupConfigurationElement"/> containing the settings for the database cleanup.
        /// </summary>
        [ConfigurationProperty("databaseCleanupSettings")]
        public DatabaseCleanupConfigurationElement DatabaseCleanupSettings
        {
            get
            {
                return (DatabaseCleanupConfigurationElement)this["databaseCleanupSettings"];
            }
        }

        /// <summary>
        /// Opens the reporting section.
        /// </summary>
        /// <param name="configurationManager">The configuration manager that should be used to open the settings.</param>
        /// <returns>A Handle to the reporting section of this Management Service.</returns>
        public static ReportingConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            // The configuration manager decides whether a missing section gives null or an
            // exception.
            return configurationManager.GetSection<ReportingConfigurationSection>(ConfigurationSectionName);
        }

        /// <summary>
        /// Creates a reporting section.
        /// </summary>
        /// <param name="configurationManager">The configuration manager that should be used to create the settings.</param>
        /// <returns>The created section.</returns>
        public static ReportingConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            // Registers a new empty section under the fixed name; child elements keep their
            // declared defaults.
            var section = new ReportingConfigurationSection();

            configurationManager.CreateSection(ConfigurationSectionName, section);

            return section;
        }
        #region Overrides of ConfigurationElement

        /// <summary>
        /// Called when an unknown attribute is encountered while deserializing.
        /// </summary>
        /// <returns>
        /// true when an unknown attribute is encountered while deserializing; otherwise, false.
        /// </returns>
        /// <param name="name">The name of the attribute that was encountered.</param>
        /// <param name="value">The value of the attribute that was encountered.</param>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // "messageTrackPollInterval" is accepted and ignored, so files that still contain it
            // load without errors.
            if (name == "messageTrackPollInterval")
            {
                return true;
            }
            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }

        #endregion
    }
}
