using JetBrains.Annotations;
using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Legacy
{
    /// <summary>
    /// Stellt die Ausführungszeistpunkte für Synchronizer-Task in der Konfigurationsdatei zur Verfügung.
    /// </summary>
    [UsedImplicitly]
    public class SynchronizationSchedulesSection : ConfigurationSection
    {
        /// <summary>
        /// All synchronization schedules read from the configuration file.
        /// </summary>
        [ConfigurationProperty(@"", IsDefaultCollection = true)]
        public SynchronizationScheduleCollection SynchronizationSchedules
        {
            get
            {
                return (SynchronizationScheduleCollection)this[@""];
            }
        }

        /// <summary>
        /// Reads through the legacy ConfigurationManager, which opens the exe configuration first
        /// if nothing is open yet.
        /// </summary>
        public static SynchronizationSchedulesSection Open()
        {
            // Builds the path "<section group>/synchronizationSchedules"; GetSection returns null
            // if that section is absent.
            string path = string.Concat(ConfigurationManager.SectionGroupId, '/', @"synchronizationSchedules");

            return ConfigurationManager.GetSection<SynchronizationSchedulesSection>(path);
        }
    }
}
