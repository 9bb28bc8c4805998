using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// Describes the configured database: how it is reached, its edition and its size.
    /// </summary>
    [Serializable]
    public class DatabaseInfo
    {
        public DatabaseConfigurationInfo Connection { get; set; } = new DatabaseConfigurationInfo();

        public SqlServerEdition Edition { get; set; }

        /// <summary>
        /// Gets or sets the space used by the data files, in bytes.
        /// </summary>
        public long DataSize { get; set; }

        /// <summary>
        /// Gets or sets the space used by the log files, in bytes.
        /// </summary>
        public long LogSize { get; set; }

        /// <summary>
        /// Gets or sets the error that occurred when the database was accessed, or <see langword="null" /> if it
        /// could be accessed.
        /// </summary>
        public ExceptionDescription AccessException { get; set; }
    }
}
