namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// Tests, creates and updates the database of a role and grants its login the permissions it
    /// needs.
    /// </summary>
    public interface IDatabaseManager
    {
        /// <summary>
        /// Tests whether the server can be reached with the given settings, whether the database
        /// exists and whether the account may create or change it.
        /// </summary>
        DatabaseTestResult CheckDatabaseAccess(DatabaseConfigurationInfo request);

        /// <summary>
        /// Creates or updates the database described by <paramref name="info"/> and stores its
        /// settings in <paramref name="settings"/>.
        /// </summary>
        void RecreateDatabase(RebuildDatabaseInfo info, IDatabaseSettings settings);

        /// <summary>
        /// Grants the login of <paramref name="settings"/> its permissions on the database,
        /// connecting with <paramref name="administrativeAuthentication"/>.
        /// </summary>
        /// <param name="databaseName">The database, or <see langword="null" /> for the one of <paramref name="settings"/>.</param>
        void FixPermissions(DatabaseAuthentication administrativeAuthentication, IDatabaseSettings settings, string databaseName = null);
    }
}
