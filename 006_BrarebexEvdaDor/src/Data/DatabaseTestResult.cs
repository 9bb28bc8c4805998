using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// The result of a test of the access to a database server and a database.
    /// </summary>
    [Serializable]
    public class DatabaseTestResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether a connection to the server could be opened.
        /// </summary>
        public bool CanConnect { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the database exists on the server.
        /// </summary>
        public bool DatabaseExists { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the account may create or change the database.
        /// </summary>
        public bool HasWriteAccess { get; set; }

        public SqlServerEdition Edition { get; set; }

        /// <summary>
        /// Gets or sets the error of the test, or <see langword="null" /> if it succeeded.
        /// </summary>
        public ExceptionDescription Error { get; set; }
    }
}
