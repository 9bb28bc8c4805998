namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Contains the names of the connection strings used in the configuration file.
    /// </summary>
    public static class ConnectionStringNames
    {
        /// <summary>
        /// The name of the connection string pointing to the database.
        /// </summary>
        public const string Database = @"Database";

        /// <summary>
        /// The name of the connection string pointing to the EvdaDor Management Service.
        /// </summary>
        public const string EvdaDor = @"EvdaDor";
    }
}
