/*
 * Creates or upgrades a SQL Server database and grants accounts access to it. CreateDatabase
 * connects to master to drop or create the database. It then reconnects to the database itself to
 * read or add a version extended property, set database options and run each queued Update newer
 * than that version. Permissions come last: it picks service accounts, this computer's account or
 * a named user, then creates the login and database user, adds the reader and writer roles and
 * grants execute on procedures, functions and user-defined types. Every connection is opened
 * unpooled with retries, and each step reports progress through UpdateProgressChanged.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// Provides functions to ensure a configuration database is available.
    /// </summary>
    public partial class DatabaseManager : IDatabaseManager
    {
        /// <summary>
        /// Boundary version 10.50. UpdateDatabaseOptions picks compatibility level 100 at or above
        /// it. ConfigurePermissionsForCustomTypes only grants on types when the server version
        /// compares strictly greater.
        /// </summary>
        private static readonly Version SqlServer2008R2Version = new Version(10, 50);

        /// <summary>
        /// Passed to ServiceManagement.GetServiceAccountPrincipals to choose the Windows accounts
        /// that get access when no user name is configured and the server is local.
        /// </summary>
        private readonly EvdaDorRoles _Roles;

        /// <summary>
        /// UpdateDatabase walks these in list order, so the order callers add them in is the order
        /// they are applied. The version property ends at the version of the last update applied.
        /// </summary>
        private readonly List<Update> _Updates = new List<Update>();

        /// <summary>
        /// Returns the live list rather than a copy, so updates added here before CreateDatabase
        /// are the ones that run.
        /// </summary>
        public IList<Update> Updates => _Updates;

        /// <summary>
        /// Both settings start as empty DatabaseSettings objects. NewSettings must be filled with
        /// server, database and optional user details before CreateDatabase or EnsurePermissions
        /// use it.
        /// </summary>
        public DatabaseManager(EvdaDorRoles roles)
        {
            _Roles = roles;
            NewSettings = new DatabaseSettings();
            OldSettings = new DatabaseSettings();
        }

        /// <summary>
        /// Read only by DropOldDatabase, which uses its ServerName and DatabaseName.
        /// </summary>
        [PublicAPI]
        public DatabaseSettings OldSettings { get; private set; }

        [PublicAPI]
        public IDatabaseSettings NewSettings { get; set; }

        /// <summary>
        /// Name of the database-level extended property that stores the schema version. It is read
        /// with null replaced by an empty string, but written as is by the add and update calls.
        /// </summary>
        [PublicAPI]
        public virtual string VersionPropertyName { get; set; }

        /// <summary>
        /// When set, CreateNewDatabase places the data file at this path, or attaches it if
        /// File.Exists finds it on the machine running this code. When empty, the server's default
        /// file locations are used.
        /// </summary>
        [PublicAPI]
        public string DatabaseFileName { get; set; }

        /// <summary>
        /// Raised with a null sender, so handlers must rely on the event arguments alone.
        /// </summary>
        public event EventHandler<DatabaseUpdateProgressEventArgs> UpdateProgressChanged;

        /// <summary>
        /// The connection has no initial catalog, so it opens in the login's default database.
        /// DropDatabase checks existence again before dropping.
        /// </summary>
        public void DropOldDatabase(DatabaseAuthentication databaseAuthentication)
        {
            using (SqlConnection connection = CreateDatabaseConnection(OldSettings.ServerName, databaseAuthentication))
            {
                if (DatabaseExists(connection, OldSettings.DatabaseName))
                {
                    DropDatabase(connection, OldSettings.DatabaseName);
                }
            }
        }

        /// <summary>
        /// Creates the database. If the database already exists and <paramref name="dropExistingDatabaseIfPresent"/> is true
        /// the existing database will be dropped and recreated. If the database already exists and <paramref name="dropExistingDatabaseIfPresent"/>
        /// is false the existing database will be upgraded.
        /// </summary>
        /// <param name="databaseAuthentication">Defines the Windows or SQL Server account to make the database connection with.</param>
        /// <param name="dropExistingDatabaseIfPresent">Specifys if the existing database will be dropped if present.</param>
        public void CreateDatabase(DatabaseAuthentication databaseAuthentication, bool dropExistingDatabaseIfPresent)
        {
            // Kept across both connections. EnsureVersionProperty rejects an existing database
            // that lacks the version property, but adds one to a database created or recreated
            // here.
            bool databaseAlreadyExists;
            // Master is used because the target database may not exist yet and must not be the
            // connection's own catalog while it is dropped or created.
            using (SqlConnection connection = CreateDatabaseConnection(NewSettings.ServerName, databaseAuthentication, "Master"))
            {
                databaseAlreadyExists = DatabaseExists(connection, NewSettings.DatabaseName);
                if (databaseAlreadyExists)
                {
                    if (dropExistingDatabaseIfPresent)
                    {
                        DropDatabase(connection, NewSettings.DatabaseName);
                        databaseAlreadyExists = false;
                    }
                }

                if (!databaseAlreadyExists)
                {
                    CreateNewDatabase(connection, NewSettings.DatabaseName);
                }
            }

            // A second connection whose catalog is the new database, so the extended property,
            // options and update scripts all apply to it rather than to master.
            using (SqlConnection connection = CreateDatabaseConnection(NewSettings.ServerName, databaseAuthentication, NewSettings.DatabaseName))
            {
                // The installed version must be known before the updates run. It is read first,
                // and an incompatible existing database fails here before any option or script
                // touches it.
                Version version = EnsureVersionProperty(databaseAlreadyExists, connection);

                UpdateDatabaseOptions(NewSettings.DatabaseName, connection);

                UpdateDatabase(version, connection);
            }

            // Runs after the updates because the grants enumerate the procedures, functions and
            // types that exist at that moment, including those the update scripts just created.
            ConfigurePermissions(NewSettings.UserName, NewSettings.Password, NewSettings.DatabaseName, NewSettings.ServerName, databaseAuthentication);
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket inside it. For example, a]b
        /// becomes [a]]b], so the name cannot end the quoted identifier early.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "[" + identifier.Replace("]", "]]") + "]";
        }

        private static void UpdateDatabaseOptions(string databaseName, SqlConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            // \W matches any non-word character, so only letters, digits and underscore pass. That
            // lets the name be placed unquoted in the ALTER DATABASE statements and inside the
            // quoted literal below. For example, my-db is rejected and my_db is accepted.
            if (Regex.IsMatch(databaseName, @"\W"))
            {
                throw new ArgumentException("The databasename must contain only alphanumeric characters.", nameof(databaseName));
            }

            // Recovery model and the automatic file and statistics options are not set on Azure
            // SQL Database. The snapshot settings below run on every engine.
            if (connection.GetEngineType() != EngineType.AzureSQLDatabase)
            {
                Trace.WriteLine("Setting recovery model");
                using (SqlCommand command = new SqlCommand($"ALTER DATABASE {databaseName} SET RECOVERY SIMPLE, AUTO_CLOSE OFF, AUTO_CREATE_STATISTICS ON, AUTO_SHRINK OFF, AUTO_UPDATE_STATISTICS ON", connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            Trace.WriteLine("Enabling snapshot isolation");
            using (SqlCommand command = new SqlCommand($"ALTER DATABASE {databaseName} SET ALLOW_SNAPSHOT_ISOLATION ON", connection))
            {
                command.ExecuteNonQuery();
            }

            Trace.WriteLine("Enabling read committed snapshot");
            using (SqlCommand command = new SqlCommand($"ALTER DATABASE {databaseName} SET READ_COMMITTED_SNAPSHOT ON", connection))
            {
                command.ExecuteNonQuery();
            }

            Trace.WriteLine("Checking compatibility level");
            using (SqlCommand command = new SqlCommand($"select compatibility_level from sys.databases where name ='{databaseName}'", connection))
            {
                int compatibilityLevel = int.Parse(command.ExecuteScalar().ToString());
                // ServerVersion "10.50.1600" parses to 10.50.1600, which is at least 10.50, giving
                // 100. "10.00.5500" gives 90. The level is only ever raised, so a database already
                // at 110 is left unchanged.
                int desiredCompatibilityLevel = new Version(connection.ServerVersion) >= SqlServer2008R2Version ? 100 : 90;
                if (compatibilityLevel < desiredCompatibilityLevel)
                {
                    Trace.WriteLine($"Setting database compatibility to {desiredCompatibilityLevel}");
                    using (SqlCommand moveCompatibility = new SqlCommand($"ALTER DATABASE {databaseName} SET COMPATIBILITY_LEVEL = {desiredCompatibilityLevel}", connection))
                    {
                        moveCompatibility.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Counts matching rows in master.dbo.sysdatabases with the name passed as a parameter, so
        /// it works from any catalog. An empty name throws as well as a null one.
        /// </summary>
        private static bool DatabaseExists(SqlConnection connection, string databaseName)
        {
            if (databaseName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            Trace.WriteLine($"Checking existence of the database '{databaseName}'.");

            bool exists;
            using (SqlCommand command = new SqlCommand("SELECT count(name) FROM master.dbo.sysdatabases WHERE name = @DatabaseName", connection))
            {
                command.Parameters.AddWithValue("@DatabaseName", databaseName);

                exists = (int)command.ExecuteScalar() > 0;
            }

            Trace.WriteLine($"Existence of database: '{databaseName}' is {exists}");
            return exists;
        }

        /// <summary>
        /// Writes the action to the trace log as well, so every progress message also appears in
        /// the log even when nothing is subscribed.
        /// </summary>
        private void OnUpdateProgressChanged(DatabaseUpdateProgressEventArgs e)
        {
            Trace.WriteLine(e.CurrentAction);
            UpdateProgressChanged?.Invoke(null, e);
        }

        /// <summary>
        /// Skips quietly when the database is absent. SINGLE_USER WITH ROLLBACK IMMEDIATE
        /// disconnects other sessions and rolls back their work, because DROP DATABASE fails while
        /// other connections are open. That step is skipped on Azure SQL Database or when the flag
        /// is false.
        /// </summary>
        private void DropDatabase(SqlConnection connection, string databaseName, bool setDatabaseToSingleUserFirst = true)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (DatabaseExists(connection, databaseName))
            {
                try
                {
                    OnUpdateProgressChanged(new DatabaseUpdateProgressEventArgs("Removing existing database"));

                    if (setDatabaseToSingleUserFirst && connection.GetEngineType() != EngineType.AzureSQLDatabase)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Set the database: '{0}' to single user to drop it later.", databaseName));
                        using (SqlCommand command = new SqlCommand($"ALTER DATABASE {QuoteIdentifier(databaseName)} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }

                    Trace.WriteLine("Drops the old database: '" + databaseName + "'");
                    using (SqlCommand command = new SqlCommand("DROP DATABASE " + QuoteIdentifier(databaseName), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Deletion of database: '" + databaseName + "' failed.");
                    // Any failure in either statement becomes a DatabaseDeletionFailedException
                    // carrying the original message text.
                    throw new DatabaseDeletionFailedException("Deletion of database failed of: " + e.Message);
                }
            }
            else
            {
                Trace.WriteLine("Database: '" + databaseName + "' does not exists. No database drop was made...");
            }
        }

        /// <summary>
        /// Builds one of three CREATE DATABASE forms and wraps any failure, with the original
        /// exception as inner, in DatabaseCreationFailedException.
        /// </summary>
        private void CreateNewDatabase(SqlConnection connection, string databaseName)
        {
            try
            {
                OnUpdateProgressChanged(new DatabaseUpdateProgressEventArgs("Creating database"));
                string sql;
                if (DatabaseFileName.IsNotNullOrEmpty())
                {
                    if (File.Exists(DatabaseFileName))
                    {
                        Trace.WriteLine("Database file does already exist. Attaching existing file.");
                        // Attaches the existing data file under the database name. Single quotes
                        // in the path are doubled, so C:\a'b.mdf becomes 'C:\a''b.mdf' inside the
                        // literal.
                        sql = string.Format(CultureInfo.InvariantCulture, "CREATE DATABASE {0} ON (NAME = {0}, FILENAME = '{1}') FOR ATTACH", QuoteIdentifier(databaseName), DatabaseFileName.Replace("'", "''"));
                    }
                    else
                    {
                        Trace.WriteLine("Database does not yet exist. Creating new database");
                        sql = string.Format("CREATE DATABASE {0} ON (NAME={0}, FILENAME='{1}') ", QuoteIdentifier(databaseName), DatabaseFileName.Replace("'", "''"));
                    }
                }
                else
                {
                    Trace.WriteLine("Database does not yet exist. Creating new database");
                    sql = "CREATE DATABASE " + QuoteIdentifier(databaseName);
                }

                Trace.WriteLine("Executing command: " + sql);
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    // Ten minutes, since creating or attaching data files can take far longer than
                    // the default command timeout.
                    command.CommandTimeout = 600;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Creation of database failed of: " + e.Message);
                throw new DatabaseCreationFailedException("The database '" + databaseName + "' could not be created. Error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Each call opens a new connection and raises a "Connecting to database" progress event. A
        /// null or empty databaseName leaves the initial catalog unset, so the login's default
        /// database is used. Pooling is off so that disposing a connection really closes it and no
        /// idle session keeps the database in use.
        /// </summary>
        private SqlConnection CreateDatabaseConnection(string serverName, DatabaseAuthentication databaseAuthentication, string databaseName = null)
        {
            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
            if (databaseName.IsNotNullOrEmpty())
            {
                connectionStringBuilder.InitialCatalog = databaseName;
            }

            connectionStringBuilder.ConnectTimeout = 180;

            OnUpdateProgressChanged(new DatabaseUpdateProgressEventArgs("Connecting to database"));

            connectionStringBuilder.DataSource = serverName;
            connectionStringBuilder.Pooling = false;

            switch (databaseAuthentication.AuthenticationType)
            {
                case DatabaseAuthenticationType.SqlServer:
                    {
                        // The credentials are those of the DatabaseAuthentication itself.
                        connectionStringBuilder.UserID = databaseAuthentication.Username;
                        connectionStringBuilder.Password = databaseAuthentication.Password;

                        Trace.WriteLine($"Using credential {databaseAuthentication.Username}/*********** to connect to database server {serverName}");

                        return GetOpenDatabaseConnection(connectionStringBuilder);
                    }
                case DatabaseAuthenticationType.ImpersonatedUserContext:
                // Impersonated and integrated modes build the same connection string. Both
                // authenticate as the Windows identity of the calling thread.
                case DatabaseAuthenticationType.IntegratedSecurity:
                    {
                        connectionStringBuilder.IntegratedSecurity = true;

                        Trace.WriteLine($"Using integrated authentication to connect to database on server {serverName}");

                        return GetOpenDatabaseConnection(connectionStringBuilder);
                    }
                default:
                    throw new InvalidOperationException($"The value of '{databaseAuthentication.AuthenticationType}' is not allowed as AuthenticationType.");
            }
        }

        /// <summary>
        /// Tries to open up to six times, the first attempt plus five retries one second apart.
        /// Once retryCounter reaches zero the exception filter fails and the last error propagates
        /// to the caller.
        /// </summary>
        private static SqlConnection GetOpenDatabaseConnection(SqlConnectionStringBuilder builder)
        {
            int retryCounter = 5;
            while (true)
            {
                try
                {
                    // A copy of the connection string is made with any password masked, so the
                    // logged string never contains the real password.
                    SqlConnectionStringBuilder loggedBuilder = new SqlConnectionStringBuilder(builder.ConnectionString);
                    if (!string.IsNullOrEmpty(loggedBuilder.Password))
                    {
                        loggedBuilder.Password = "***********";
                    }

                    Trace.WriteLine("Connection string: " + loggedBuilder.ConnectionString);
                    SqlConnection connection = new SqlConnection(builder.ConnectionString);

                    connection.Open();

                    return connection;
                }
                catch when (retryCounter > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    retryCounter--;
                }
            }
        }

        public void EnsurePermissions(DatabaseAuthentication authentication, string databaseName = null)
        {
            // Uses the same NewSettings values as CreateDatabase, but allows a different database
            // name. Null falls back to NewSettings.DatabaseName.
            ConfigurePermissions(NewSettings.UserName, NewSettings.Password, databaseName ?? NewSettings.DatabaseName, NewSettings.ServerName, authentication);
        }

        /// <summary>
        /// Chooses the accounts on one server-level connection, then closes it and configures each
        /// account on connections of its own. An explicit user name is always treated as a SQL
        /// Server login with the given password. Only the two fallback cases use Windows logins.
        /// </summary>
        private void ConfigurePermissions(string username, string password, string database, string serverName, DatabaseAuthentication databaseAuthentication)
        {
            bool accountIsWindowsUser = false;
            List<string> accounts = new List<string>();

            OnUpdateProgressChanged(new DatabaseUpdateProgressEventArgs("Configuring permissions"));

            using (SqlConnection connection = CreateDatabaseConnection(serverName, databaseAuthentication))
            {
                if (string.IsNullOrEmpty(username) && IsDatabaseServerLocal(connection))
                {
                    // Database server is local and no user was provided. Use configuration account and local Windows accounts.
                    IdentityReferenceCollection identityReferenceCollection = new IdentityReferenceCollection();
                    foreach (IdentityReference serviceAccount in ServiceManagement.GetServiceAccountPrincipals(_Roles))
                    {
                        identityReferenceCollection.Add(serviceAccount);
                    }

                    // Converts the service principals, typically SIDs, into DOMAIN\name account
                    // strings, which is the form CREATE LOGIN ... FROM WINDOWS needs.
                    identityReferenceCollection = identityReferenceCollection.Translate(typeof(NTAccount));

                    Trace.WriteLine("Running at least on Windows 2003 and database server is local");
                    accounts.AddRange(identityReferenceCollection.Select(reference => reference.Value));
                    accountIsWindowsUser = true;
                }
                else
                {
                    if (string.IsNullOrEmpty(username) && !IsDatabaseServerLocal(connection))
                    {
                        // Database server is remote and no user was provided. Use this computer.
                        username = SystemInfo.GetComputerObjectName(ExtendedNameFormat.SamCompatibleNameSamCompatibleA);
                        Trace.WriteLine("Running at least on Windows 2003 and database server is remote. Granting database access to " + username);
                        accountIsWindowsUser = true;

                        accounts.Add(username);
                    }
                    else if (string.IsNullOrEmpty(username))
                    {
                        return;
                    }
                    else
                    {
                        accounts.Add(username);
                    }
                }
            }

            foreach (string account in accounts)
            {
                ConfigurePermissionsForUser(account, accountIsWindowsUser, password, database, serverName, databaseAuthentication);
            }
        }

        /// <summary>
        /// Returns the login's SID, or null when no row matches, because ExecuteScalar yields null
        /// for an empty result. Azure SQL Database is queried through sys.sql_logins; other engines
        /// use sys.server_principals.
        /// </summary>
        private static byte[] GetSidForUser(string username, SqlConnection connection, bool isAzure)
        {
            using (SqlCommand findLoginCommand = new SqlCommand(isAzure ? "select sid from sys.sql_logins where name=@loginame" : "select sid from sys.server_principals where name=@loginame", connection) { CommandType = CommandType.Text })
            {
                findLoginCommand.Parameters.AddWithValue("@loginame", username);
                return (byte[])findLoginCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Works in two phases. On a connection without a catalog it finds or creates the server
        /// login and reads its SID. On a connection to the database it maps that SID to a database
        /// user, creating one if needed, adds the reader and writer roles and grants execute
        /// rights.
        /// </summary>
        private void ConfigurePermissionsForUser([NotNull] string username, bool accountIsWindowsUser, string password, string database, string server, DatabaseAuthentication authentication)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(username));
            }

            byte[] sid;
            bool isAzure;
            using (SqlConnection connection = CreateDatabaseConnection(server, authentication, null))
            {
                Trace.WriteLine("Checking server login for " + username + "...");

                isAzure = connection.GetEngineType() == EngineType.AzureSQLDatabase;

                sid = GetSidForUser(username, connection, isAzure);
                // No login exists yet. Once it is created, the SID is read again so the database
                // step can match it.
                if (sid == null)
                {
                    Trace.WriteLine("Creating login");
                    using (SqlCommand createLoginCommand = accountIsWindowsUser ?
                        new SqlCommand("CREATE LOGIN " + QuoteIdentifier(username) + " FROM WINDOWS", connection) :
                        new SqlCommand("CREATE LOGIN " + QuoteIdentifier(username) + " WITH PASSWORD=N'" + (password ?? string.Empty).Replace("'", "''") + "'", connection))
                    {
                        // For SQL logins the logged text masks the password, so only Windows login
                        // commands are logged verbatim.
                        Trace.WriteLine("Executing command: " + (accountIsWindowsUser ? createLoginCommand.CommandText : "CREATE LOGIN " + QuoteIdentifier(username) + " WITH PASSWORD=N'***********'"));
                        createLoginCommand.CommandType = CommandType.Text;
                        createLoginCommand.ExecuteNonQuery();
                    }

                    sid = GetSidForUser(username, connection, isAzure);
                }
            }

            using (SqlConnection connection = CreateDatabaseConnection(server, authentication, database))
            {
                Trace.WriteLine("Checking permissions...");

                string loginName;
                // The database user is looked up by SID, not by name, because a user mapped to the
                // login may have a different name than the login.
                using (SqlCommand findDatabaseLoginCommand = new SqlCommand("select name from sys.database_principals where sid=@Id", connection) { CommandType = CommandType.Text })
                {
                    findDatabaseLoginCommand.Parameters.AddWithValue("@Id", sid);
                    // Null when the login has no user in this database yet. EnsureLogin then
                    // creates one.
                    loginName = (string)findDatabaseLoginCommand.ExecuteScalar();
                }

                loginName = EnsureLogin(username, loginName, isAzure, connection);

                Trace.WriteLine("Adding " + loginName + " to db_datawriter role");
                using (SqlCommand addLoginToRoleCommand = new SqlCommand("sp_addrolemember", connection) { CommandType = CommandType.StoredProcedure })
                {
                    addLoginToRoleCommand.Parameters.AddWithValue("@rolename", "db_datawriter");
                    addLoginToRoleCommand.Parameters.AddWithValue("@membername ", loginName);
                    addLoginToRoleCommand.ExecuteNonQuery();
                }

                Trace.WriteLine("Adding " + loginName + " to db_datareader role");
                using (SqlCommand addLoginToRoleCommand = new SqlCommand("sp_addrolemember", connection) { CommandType = CommandType.StoredProcedure })
                {
                    addLoginToRoleCommand.Parameters.AddWithValue("@rolename", "db_datareader");
                    addLoginToRoleCommand.Parameters.AddWithValue("@membername ", loginName);
                    addLoginToRoleCommand.ExecuteNonQuery();
                }

                // The grants need the database user name resolved above, not the server login
                // name, since GRANT and sp_addrolemember act on database principals.
                ConfigurePermissionsForStoredProceduresAndFunctions(connection, loginName);
                ConfigurePermissionsForCustomTypes(connection, loginName);
            }
        }

        private static void ConfigurePermissionsForCustomTypes(SqlConnection connection, string loginName)
        {
            Trace.WriteLine($"Server version is {connection.ServerVersion} ({new Version(connection.ServerVersion)})");

            // Version(10,50) has undefined build and revision parts, which compare lower than any
            // defined part. "10.50.1600" is therefore greater and passes, while "10.00.5500" does
            // not.
            if (new Version(connection.ServerVersion) > SqlServer2008R2Version)
            {
                Trace.WriteLine("Enumerating custom types procedures");

                List<string> customTypes;
                // Lists every user-defined type as schema.type for the GRANT EXECUTE ON TYPE::
                // statements below.
                using (SqlCommand findCustomTypes = new SqlCommand(
                    @"select [schema].name + '.' + [type].name as name from sys.types as [type]
join sys.schemas as [schema]
on [type].schema_id = [schema].schema_id
where is_user_defined = 1", connection))
                {
                    customTypes = new List<string>();
                    using (SqlDataReader reader = findCustomTypes.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Trace.WriteLine("Found custom type " + reader.GetString(0));
                            customTypes.Add(reader.GetString(0));
                        }
                    }
                }

                Trace.WriteLine($"Found {customTypes.Count} custom types.");
                StringBuilder batch = new StringBuilder();

                // All grants go in one batch on one round trip. When there are no types, no
                // command is sent.
                if (customTypes.Count > 0)
                {
                    foreach (string customType in customTypes)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Granting Execute permission on procedure {0} for user {1}", customType, loginName));
                        batch.AppendFormat("GRANT EXECUTE ON TYPE::{0} TO {1};", customType, QuoteIdentifier(loginName));
                    }

                    using (SqlCommand grantCommands = new SqlCommand(batch.ToString(), connection))
                    {
                        grantCommands.ExecuteNonQuery();
                    }
                }
            }
        }

        private static void ConfigurePermissionsForStoredProceduresAndFunctions(SqlConnection connection, string loginName)
        {
            Trace.WriteLine("Enumerating stored procedures");

            List<string> storedProcedures;
            // sys.objects type P is a stored procedure and FN a scalar function. Procedures and
            // functions in every schema are included.
            using (SqlCommand findStoredProcedures = new SqlCommand("SELECT [schema].name, objects.name from sys.objects objects\r\n" +
                                                                    "join sys.schemas as [schema]\r\n" +
                                                                    "on objects.schema_id = [schema].schema_id\r\n" +
                                                                    "WHERE type = 'P' OR type = 'FN'", connection))
            {
                storedProcedures = new List<string>();
                using (SqlDataReader reader = findStoredProcedures.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        storedProcedures.Add($"[{reader.GetString(0)}].[{reader.GetString(1)}]");
                    }
                }
            }

            var batch = new StringBuilder();

            // All grants go in one batch. An empty database sends no command.
            if (storedProcedures.Count > 0)
            {
                foreach (string storedProcedure in storedProcedures)
                {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Granting Execute permission on procedure/function {0} for user {1}", storedProcedure, loginName));
                    batch.AppendFormat("GRANT EXECUTE ON {0} TO {1};", storedProcedure, QuoteIdentifier(loginName));
                }

                using (SqlCommand grantCommands = new SqlCommand(batch.ToString(), connection))
                {
                    grantCommands.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the database user name to use for roles and grants. An existing user is reused
        /// as found. Otherwise a user named after the login is created, with CREATE USER FOR LOGIN
        /// on Azure SQL Database and sp_grantdbaccess elsewhere.
        /// </summary>
        private static string EnsureLogin(string userName, string existingLoginName, bool isAzure, SqlConnection connection)
        {
            string loginName;
            if (existingLoginName.IsNullOrEmpty())
            {
                Trace.WriteLine("Granting database access to " + userName);

                using (SqlCommand createUserCommand = new SqlCommand(isAzure ? $"create user {QuoteIdentifier(userName)} for login {QuoteIdentifier(userName)}" : "sp_grantdbaccess", connection) { CommandType = isAzure ? CommandType.Text : CommandType.StoredProcedure })
                {
                    if (!isAzure)
                    {
                        createUserCommand.Parameters.AddWithValue("@loginame", userName);
                    }

                    createUserCommand.ExecuteNonQuery();

                    loginName = userName;
                }
            }
            else
            {
                loginName = existingLoginName;
            }

            return loginName;
        }

        /// <summary>
        /// Compares the client workstation name reported by HOST_NAME() with the server's machine
        /// name. They match either exactly or as HOST\instance. For example, host APP01 with server
        /// APP01\SQLEXPRESS counts as local, while APP02 does not.
        /// </summary>
        private static bool IsDatabaseServerLocal(SqlConnection connection)
        {
            string hostName;
            using (SqlCommand getHostName = connection.CreateCommand())
            {
                getHostName.CommandType = CommandType.Text;
                getHostName.CommandText = "select HOST_NAME()";

                // A null host name becomes empty, so the comparison below cannot throw on it.
                hostName = (string)getHostName.ExecuteScalar() ?? string.Empty;
                Trace.WriteLine("Database client hostname: " + hostName);
            }

            string serverName;
            using (SqlCommand getServerName = connection.CreateCommand())
            {
                getServerName.CommandType = CommandType.Text;
                // Falls back through MachineName, ComputerNamePhysicalNetBIOS and ServerName until
                // one is not null.
                getServerName.CommandText = "select Coalesce(ServerProperty('machinename'), coalesce(ServerProperty('ComputerNamePhysicalNetBIOS'), ServerProperty('SERVERNAME')))";
                object serverNameResult = getServerName.ExecuteScalar();

                if (serverNameResult is DBNull)
                {
                    throw new InvalidOperationException("The @@SERVERNAME variable in SQL Server is null. The setup cannot continue until this issue has been resolved.");
                }

                serverName = (string)serverNameResult;
                Trace.WriteLine("Database SERVERNAME: " + serverName);
            }

            bool isLocal = serverName.Equals(hostName, StringComparison.OrdinalIgnoreCase)                     // database server is local and equals the engine host name
                           || serverName.StartsWith(hostName + "\\", StringComparison.OrdinalIgnoreCase);      // database server is local and is an instance
            Trace.WriteLine("Server is local: " + isLocal);
            return isLocal;
        }

        /// <summary>
        /// Reads the database-level extended property named VersionPropertyName. If the property is
        /// present, its value is parsed as the installed version. If it is missing, an existing
        /// database is rejected as incompatible, while a new one gets the property set to version
        /// 0.0 so every queued update applies.
        /// </summary>
        private Version EnsureVersionProperty(bool databaseAlreadyExists, SqlConnection connection)
        {
            Version installedVersion;

            Trace.WriteLine("Checking existence of property " + VersionPropertyName);

            using (SqlCommand versionCommand = new SqlCommand("SELECT value FROM sys.fn_listextendedproperty (@name, null, null, null, null, null, default)", connection))
            {
                versionCommand.Parameters.AddWithValue("@name", VersionPropertyName ?? string.Empty);
                object result = versionCommand.ExecuteScalar();

                // ExecuteScalar returns null when no property row exists. A value that is not a
                // valid version string makes the Version constructor throw.
                if (result != null)
                {
                    installedVersion = new Version(result.ToString());
                    Trace.WriteLine("Found. Current version is " + installedVersion);
                    return installedVersion;
                }
            }

            if (databaseAlreadyExists)
            {
                throw new InvalidOperationException("The selected database is incompatible.");
            }

            // new Version() is 0.0, stored as the string "0.0", which is lower than any real
            // update version.
            installedVersion = new Version();

            Trace.WriteLine("Adding version property");
            using (SqlCommand command = new SqlCommand("sp_addextendedproperty", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@name", VersionPropertyName);
                command.Parameters.AddWithValue("@value", installedVersion.ToString());

                command.ExecuteNonQuery();
            }

            return installedVersion;
        }

        /// <summary>
        /// Every update whose version exceeds the version read at the start runs through
        /// UpdateInstaller on this connection. After each one the property is set to that update's
        /// version, so if a later update throws, the property still records the last one completed.
        /// </summary>
        private void UpdateDatabase(Version installedVersion, SqlConnection connection)
        {
            OnUpdateProgressChanged(new DatabaseUpdateProgressEventArgs("Loading update file"));

            Trace.WriteLine("Current Database version is " + installedVersion);

            foreach (Update update in _Updates)
            {
                Trace.WriteLine($"Found update instructions for version {update.Version}");
                if (installedVersion < update.Version)
                {
                    OnUpdateProgressChanged(new DatabaseUpdateProgressEventArgs($"Updating database to version {update.Version}"));

                    UpdateInstaller updateInstaller = new UpdateInstaller(update, connection);
                    updateInstaller.Execute();

                    UpdateVersionProperty(update.Version, connection);
                    Trace.Unindent();
                }
                else
                {
                    Trace.WriteLine("Current version is greater than the update instruction. Ignoring.");
                }
            }
        }

        private void UpdateVersionProperty(Version version, SqlConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // sp_updateextendedproperty only changes an existing property. EnsureVersionProperty
            // has created it before any update runs.
            using (SqlCommand updatePropertyCommand = new SqlCommand("sp_updateextendedproperty", connection))
            {
                updatePropertyCommand.CommandType = CommandType.StoredProcedure;
                updatePropertyCommand.Parameters.AddWithValue("@name", VersionPropertyName);
                updatePropertyCommand.Parameters.AddWithValue("@value", version.ToString());

                updatePropertyCommand.ExecuteNonQuery();
            }
        }
    }
}
