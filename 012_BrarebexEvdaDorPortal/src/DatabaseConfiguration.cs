using System;
using System.Collections.Generic;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using System.Data.SqlClient;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Building block to work with the database at the portal side or management console side.
    /// </summary>
    public class DatabaseConfiguration : IDatabaseConfiguration, IDatabaseSettings
    {
        /// <summary>
        /// Creates a new configuration instance.
        /// </summary>
        /// <param name="configurationManager">Confiuguration service to load and save the configuration for database access.</param>
        /// <param name="databaseManager">Lazy services to get access to the database server.</param>
        /// <param name="databaseService">Lazy services to get access to the database server.</param>
        public DatabaseConfiguration(
            [NotNull] IConfigurationManager configurationManager,
            [NotNull] Lazy<IDatabaseManager> databaseManager,
            [NotNull] Lazy<IDatabaseService> databaseService)
        {
            _ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _DatabaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
            _DatabaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
        }

        /// <summary>
        /// Returns the name of the database that is stored in configuration.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                // Each getter parses the connection string afresh, so it reflects the latest value
                // saved through the configuration manager.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString());
                return builder.InitialCatalog;
            }
            set
            {
                // The setters rebuild from GetConnectionString, so the saved string also picks up
                // the MARS and asynchronous flags.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString()) { InitialCatalog = value };
                _ConfigurationManager.SetConnectionString("Database", builder.ToString());
            }
        }

        /// <summary>
        /// Returns the server name for the database that is stored in configuration.
        /// </summary>
        public string ServerName
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString());
                return builder.DataSource;
            }
            set
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString()) { DataSource = value };
                _ConfigurationManager.SetConnectionString("Database", builder.ToString());
            }
        }

        /// <summary>
        /// Returns the user name for the database that is stored in configuration.
        /// </summary>
        public string UserName
        {
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString());
                return builder.UserID;
            }
            set
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString());
                // A non-empty user name switches to SQL authentication; a null or empty one
                // removes the user ID and switches to Windows authentication.
                if (value.IsNotNullOrEmpty())
                {
                    builder.UserID = value;
                    builder.IntegratedSecurity = false;
                }
                else
                {
                    builder.Remove("User ID");
                    builder.IntegratedSecurity = true;
                }

                _ConfigurationManager.SetConnectionString("Database", builder.ToString());
            }
        }

        /// <summary>
        /// Returns or sets the password for the database that is stored in configuration.
        /// </summary>
        public string Password
        { 
            get
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString());
                return builder.Password;
            }
            set
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetConnectionString());
                // A null or empty password removes the key from the string rather than storing an
                // empty value.
                if (value.IsNotNullOrEmpty())
                {
                    builder.Password = value;
                }
                else
                {
                    builder.Remove("Password");
                }

                _ConfigurationManager.SetConnectionString("Database", builder.ToString());
            }
        }

        private string GetConnectionString(DatabaseAuthentication authentication = null)
        {
            // The stored "Database" string is the base; the MARS and asynchronous flags are added
            // on every read, so callers always get them even if the stored string lacks them.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_ConfigurationManager.GetConnectionString("Database"));

            builder.MultipleActiveResultSets = true;
            builder.AsynchronousProcessing = true;

            // With no authentication given, the stored credentials are kept as they are; an
            // authentication type outside the two cases also leaves them unchanged.
            if (authentication != null)
            {
                switch (authentication.AuthenticationType)
                {
                    case DatabaseAuthenticationType.EvdaDorSql:
                    {
                        builder.IntegratedSecurity = false;
                        builder.Password = authentication.Password;
                        builder.UserID = authentication.Username;
                        break;
                    }

                    case DatabaseAuthenticationType.WindowsSecurity:
                    {
                        builder.IntegratedSecurity = true;
                        // Clearing the password and user ID makes Windows authentication the only
                        // credential in the returned string.
                        builder.Password = null;
                        builder.UserID = null;
                        break;
                    }
                }
            }
            
            return builder.ConnectionString;
        }

        /// <summary>
        /// Returns the configuration info to connect to the current database.
        /// </summary>
        /// <returns>A <see cref="DatabaseInfo"/> instance.</returns>
        public DatabaseInfo GetConnectionConfiguration()
        {
            // The raw stored string is read here, not GetConnectionString, so the report shows the
            // configured values without the added flags.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_ConfigurationManager.GetConnectionString("Database"));

            var databaseInfo = new DatabaseInfo
            {
                Connection =
                {
                    DatabaseName = builder.InitialCatalog,
                    Username = builder.IntegratedSecurity ? null : builder.UserID,
                    Password = builder.Password
                }
            };

            // A data source of the form "server\instance" is split into server and instance names;
            // any other count of backslashes keeps only the first part as the server name.
            string[] split = builder.DataSource.Split('\\');
            if (split.Length == 2)
            {
                databaseInfo.Connection.ServerName = split[0];
                databaseInfo.Connection.InstanceName = split[1];
            }
            else
            {
                databaseInfo.Connection.ServerName = split[0];
            }

            // A connection failure does not throw; it is stored on the result so the settings can
            // still be shown.
            try
            {
                using (SqlConnection connection = _DatabaseService.Value.CreateConnection())
                {
                    DatabaseInfoHelper.GetDatabaseSize(connection, databaseInfo);

                    databaseInfo.Edition = DatabaseInfoHelper.GetSqlServerEdition(connection);
                }
            }
            catch (Exception exc)
            {
                databaseInfo.AccessException = new ExceptionDescription(exc);
            }

            return databaseInfo;
        }

        /// <summary>
        /// Tests the given data to see wether we have write access to the server and the database.
        /// </summary>
        /// <param name="request">Data to test.</param>
        public DatabaseTestResult CheckDatabaseAccess(DatabaseConfigurationInfo request)
        {
            return _DatabaseManager.Value.CheckDatabaseAccess(request);
        }
        
        /// <summary>
        /// Recreates the configured database on several criterias.
        /// </summary>
        /// <param name="info">The information about what to do.</param>
        public void ReplaceOrUpdateDatabase(RebuildDatabaseInfo info)
        {
            // This object is passed on as the settings source, so the manager works with the
            // connection string that is configured here.
            _DatabaseManager.Value.RecreateDatabase(info, this);
        }

        /// <summary>
        /// Adjusts the permissions for the EvdaDor sql account after restore.
        /// </summary>
        /// <param name="administrativeAuthentication">The credentials to use accessing the sql server.</param>
        /// <param name="databaseName">The database to fix also the access rights.</param>
        public void FixPermissions(
            DatabaseAuthentication administrativeAuthentication,
            string databaseName = null)
        {
            _DatabaseManager.Value.FixPermissions(administrativeAuthentication, this, databaseName);
        }
        
        /// <summary>
        /// The configuration manager that knows where to put the configuration for database access.
        /// </summary>
        [NotNull]
        private readonly IConfigurationManager _ConfigurationManager;

        /// <summary>
        /// The service that manages the databases.
        /// </summary>
        [NotNull]
        private readonly Lazy<IDatabaseManager> _DatabaseManager;
        
        /// <summary>
        /// The service that manages the database connections.
        /// </summary>
        private readonly Lazy<IDatabaseService> _DatabaseService;
    }
}
