/*
 * Holds the timing settings for domain trust maintenance and opens or creates the section under
 * its fixed name, in the same way as the other sections here. Both intervals are optional TimeSpan
 * attributes whose defaults are written as text and parsed by the configuration system.
 */
using System;
using System.Configuration;
using JetBrains.Annotations;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
    public class DomainTrustMaintenanceSettingsSection : ConfigurationSection
    {
        private const string SectionName = "brarebex.EvdaDor.DomainTrustMaintenance";

        public static DomainTrustMaintenanceSettingsSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<DomainTrustMaintenanceSettingsSection>(SectionName);
        }

        /// <summary>
        /// Returns the new, empty section; until they are set, both intervals read as their
        /// defaults.
        /// </summary>
        public static DomainTrustMaintenanceSettingsSection Create([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new DomainTrustMaintenanceSettingsSection();

            configurationManager.CreateSection(SectionName, section);

            return section;
        }



        /// <summary>
        /// The default "02:00:00" parses as two hours.
        /// </summary>
        [ConfigurationProperty("pauseBetweenRuns", IsRequired = false, DefaultValue = "02:00:00")]
        public TimeSpan PauseBetweenRuns
        {
            get => (TimeSpan)base["pauseBetweenRuns"];

            set => base["pauseBetweenRuns"] = value;
        }

        /// <summary>
        /// The default "1.00:00:00" uses the days.hours:minutes:seconds form, so it means one day,
        /// or 24 hours.
        /// </summary>
        [ConfigurationProperty("refreshInterval", IsRequired = false, DefaultValue = "1.00:00:00")]
        public TimeSpan RefreshInterval
        {
            get => (TimeSpan)base["refreshInterval"];

            set => base["refreshInterval"] = value;
        }

    }
}
