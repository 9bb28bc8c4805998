/*
 * Carries out database checks and setup for the installer: testing access to a server, creating
 * the database and fixing permissions. Connection details come from DatabaseConfigurationInfo and
 * become a data source and an authentication through the two helpers at the end. RecreateDatabase
 * and FixPermissions store the target settings in NewSettings before they call CreateDatabase or
 * EnsurePermissions.
 */
using System;
using System.Data.SqlClient;

namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// The database tasks a role's configuration hands on to the manager.
    /// </summary>
    public partial class DatabaseManager
    {
        public DatabaseTestResult CheckDatabaseAccess(DatabaseConfigurationInfo request)
        {
            // The fields are filled as each step succeeds; an exception at any point goes into
            // Error, and the fields already set keep their values, so CanConnect can be true
            // alongside an error.
            DatabaseTestResult result = new DatabaseTestResult();
            try
            {
                // Connecting to master lets the check work whether or not the target database
                // exists.
                using (SqlConnection connection = CreateDatabaseConnection(GetDataSource(request), GetAuthentication(request), "master"))
                {
                    result.CanConnect = true;
                    result.Edition = DatabaseInfoHelper.GetSqlServerEdition(connection);
                    result.DatabaseExists = DatabaseExists(connection, request.DatabaseName);

                    // An existing database must be changeable by the account, a missing one creatable.
                    using (SqlCommand command = new SqlCommand(result.DatabaseExists
                               ? "SELECT HAS_PERMS_BY_NAME(@DatabaseName, 'DATABASE', 'ALTER')"
                               : "SELECT HAS_PERMS_BY_NAME(NULL, NULL, 'CREATE ANY DATABASE')", connection))
                    {
                        // The parameter is added for both queries, although the create query does
                        // not use it.
                        command.Parameters.AddWithValue("@DatabaseName", request.DatabaseName);
                        // Anything but an int of 1, including a NULL from the server, counts as no
                        // write access.
                        result.HasWriteAccess = command.ExecuteScalar() is int permitted && permitted == 1;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Error = new ExceptionDescription(ex);
            }

            return result;
        }

        public void RecreateDatabase(RebuildDatabaseInfo info, IDatabaseSettings settings)
        {
            // NewSettings is built from the target connection, even when an administrative
            // connection does the creating.
            NewSettings = new DatabaseSettings
            {
                ServerName = GetDataSource(info.Connection),
                DatabaseName = info.Connection.DatabaseName,
                UserName = info.Connection.Username,
                Password = info.Connection.Password
            };

            // The administrative connection is used when one is given; otherwise the target
            // connection's own credentials are used.
            CreateDatabase(GetAuthentication(info.AdministrativeConnection ?? info.Connection), info.DropExistingDatabase);

            // The settings are stored only once the database is ready.
            settings.ServerName = NewSettings.ServerName;
            settings.DatabaseName = NewSettings.DatabaseName;
            settings.UserName = NewSettings.UserName;
            settings.Password = NewSettings.Password;
        }

        public void FixPermissions(DatabaseAuthentication administrativeAuthentication, IDatabaseSettings settings, string databaseName = null)
        {
            // The given settings become NewSettings before EnsurePermissions runs, and a null
            // databaseName is passed on as it is.
            NewSettings = settings;
            EnsurePermissions(administrativeAuthentication, databaseName);
        }

        private static string GetDataSource(DatabaseConfigurationInfo connection)
        {
            // Example: server "db01" and instance "SQLEXPRESS" give "db01\SQLEXPRESS", and a null
            // or empty instance gives "db01".
            return connection.InstanceName.IsNullOrEmpty() ? connection.ServerName : connection.ServerName + "\\" + connection.InstanceName;
        }

        /// <summary>
        /// A <see langword="null" /> user name selects Windows security.
        /// </summary>
        private static DatabaseAuthentication GetAuthentication(DatabaseConfigurationInfo connection)
        {
            // Only null selects Windows security; an empty user name still selects EvdaDorSql
            // authentication, with an empty name.
            return connection.Username == null
                ? new DatabaseAuthentication(DatabaseAuthenticationType.WindowsSecurity)
                : new DatabaseAuthentication(DatabaseAuthenticationType.EvdaDorSql) { Username = connection.Username, Password = connection.Password };
        }
    }
}
