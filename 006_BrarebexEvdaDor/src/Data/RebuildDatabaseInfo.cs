using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// Describes how the configured database is replaced or updated.
    /// </summary>
    [Serializable]
    public class RebuildDatabaseInfo
    {
        /// <summary>
        /// Gets or sets the database to use from now on.
        /// </summary>
        public DatabaseConfigurationInfo Connection { get; set; }

        /// <summary>
        /// Gets or sets the credentials used to create the database and grant the permissions, or
        /// <see langword="null" /> to use the credentials of <see cref="Connection" />.
        /// </summary>
        public DatabaseConfigurationInfo AdministrativeConnection { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an existing database of the same name is dropped and created again.
        /// If <see langword="false" />, an existing database is updated.
        /// </summary>
        public bool DropExistingDatabase { get; set; }
    }
}
