using System;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Legacy
{
    /// <summary>
    /// Zentraler Zugriff auf die Konfiguration des Synchronizer.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// The name used for the surrounding section group.
        /// </summary>
        public const string SectionGroupId = @"brarebex.evdador.directorysynchronization";

        /// <summary>
        /// Den Pfad zur Konfigurationsdatei zurück.
        /// </summary>
        public static string ConfigurationPath
        {
            // Returns null until Open has run, instead of throwing.
            get
            {
                return _Configuration?.FilePath;
            }
        }

        /// <summary>
        /// Gets a list of synchronization jobs defined in the configuration file.
        /// </summary>
        public static SynchronizationScheduleCollection SynchronizationSettings
        {
            // Throws NullReferenceException if Open has not run or the schedules section was not
            // found, because _Synchronization is then null.
            get
            {
                return _Synchronization.SynchronizationSchedules;
            }
        }

        /// <summary>
        /// Process-wide static state: the first successful Open fixes these for the lifetime of the
        /// process.
        /// </summary>
        private static System.Configuration.Configuration _Configuration;
        private static bool _Opened;
        private static SynchronizationSchedulesSection _Synchronization;

        #region Connection strings

        /// <summary>
        /// Filled by Open; every connection string accessor below dereferences it, so Open must run
        /// first.
        /// </summary>
        private static ConnectionStringsSection ConnectionStrings
        {
            get;
            set;
        }

        /// <summary>
        /// Zugriff auf den Connectionstring nach der Datenbank von Evdador.
        /// </summary>
        public static string EvdaDorConnectionString
        {
            get
            {
                return GetConnectionString(ConnectionStringNames.EvdaDor);
            }
            set
            {
                SetConnectionString(ConnectionStringNames.EvdaDor, value);
            }
        }

        /// <summary>
        /// Zugriff auf den Connectionstring nach der Datenbank von Evdador.
        /// </summary>
        public static string DatabaseConnectionString
        {
            get
            {
                return GetConnectionString(ConnectionStringNames.Database);
            }
            set
            {
                SetConnectionString(ConnectionStringNames.Database, value);
            }
        }

        #endregion

        #region Open

        /// <summary>
        /// Lädt die komplette Konfiguration
        /// </summary>
        public static void Open()
        {
            Open(System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
        }

        /// <summary>
        /// Lädt die komplette Konfiguration
        /// </summary>
        public static void Open(System.Configuration.Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Later calls are ignored even with a different configuration object, so the first
            // caller decides which file is used.
            if (_Opened)
            {
                return;
            }
            // The flag is set before the section is read because
            // SynchronizationSchedulesSection.Open calls GetSection, which calls Open again;
            // without the flag that call would recurse forever.
            _Configuration = configuration;
            _Opened = true;

            // Lese die Einstellungen für die aufzurufenden Tasks und deren Events
            _Synchronization = SynchronizationSchedulesSection.Open();

            // Lese die ConnectionStrings
            ConnectionStrings = _Configuration.ConnectionStrings;
        }

        /// <summary>
        /// Ruft den Konfigurationsbereich mit dem angegebenen Namen aus der Anwendungskonfigurationsdatei eines Rechners ab.
        /// </summary>
        /// <returns>Gibt den Konfigurationsbereich zurück.</returns>
        /// <param name="name">Der Schlüsselname in der Konfigurationsdatei. Dieser wird zur Bestimmung des zurückzugebenden Konfigurationsbereichsobjekts verwendet.</param>
        public static T GetSection<T>(string name)
            where T : ConfigurationSection
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Ensures the default exe configuration is loaded; this does nothing once any
            // configuration has been opened.
            Open();

            return (T)_Configuration.GetSection(name);
        }

        #endregion

        #region Schreibende Methoden

        /// <summary>
        /// Prüft, ob ein Connectionstring mit einem bestimmten Wert in der Konfigurationsdatei existiert.
        /// </summary>
        public static bool ConnectionStringsExists(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Throws NullReferenceException if Open has not run yet.
            return ConnectionStrings.ConnectionStrings[key] != null;
        }

        /// <summary>
        /// Setzt den Wert eines Connectionstrings
        /// </summary>
        /// <param name="name">Der Name des zu setzenden Connectionstrings</param>
        /// <param name="value">Der Wert des zu setzenden Connectionstrings</param>
        public static void SetConnectionString(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            // Empty values are rejected, so a connection string cannot be cleared through this
            // method.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            // This only changes the in-memory configuration; nothing here saves the file.
            var connectionStringSetting = ConnectionStrings.ConnectionStrings[name];

            if (connectionStringSetting == null)
            {
                connectionStringSetting = new ConnectionStringSettings(name, value);

                ConnectionStrings.ConnectionStrings.Add(connectionStringSetting);
            }
            else
            {
                connectionStringSetting.ConnectionString = value;
            }
        }

        /// <summary>
        /// Gibt den Wert des angegebenen Connectionstrings zurück
        /// </summary>
        /// <param name="name">Der Name des zu holenden Connectionstrings</param>
        /// <returns>Der Wert des angegebenen Connectionstrings</returns>
        public static string GetConnectionString(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            var element = ConnectionStrings.ConnectionStrings[name];

            if (element != null)
            {
                return element.ConnectionString;
            }
            // A missing entry yields an empty string, not null, so callers cannot tell a missing
            // entry from an empty one.
            return string.Empty;
        }

        #endregion

        #region Migrate Old Configuration

        /// <summary>
        /// Migrates the FileBased configuration into the ADBased configuration.
        /// </summary>
        public static void Migrate(IntranetServicesConfigurationSection configuration, ConnectionStringsSection connectionStrings)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (connectionStrings == null)
            {
                throw new ArgumentNullException(nameof(connectionStrings));
            }

            // Loads the legacy file if it is not loaded yet; a missing schedules section makes the
            // migration end without changes.
            Open();

            if (_Synchronization == null || SynchronizationSettings == null)
            {
                return;
            }

            foreach (UserSynchronizationConfigurationElement legacySynchronization in SynchronizationSettings)
            {
                configuration.AddressSynchronizations.Add(legacySynchronization);
            }

            // The database string is copied even when it is missing, in which case the copied
            // value is an empty string.
            connectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(ConnectionStringNames.Database, DatabaseConnectionString));
        }

        #endregion
    }
}
