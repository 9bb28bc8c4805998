// Stand-in for SQL Server (see README): the T-SQL engine over PostgreSQL. A SQL Server database is a
// PostgreSQL database copied from a model database that holds the system views; the logins and the
// database options are kept in the PostgreSQL database "master".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Npgsql;

namespace SqlServer.Engine
{
    /// <summary>Runs the clients' T-SQL on PostgreSQL; one instance serves the whole server.</summary>
    public sealed class PostgresQueryEngine : IQueryEngine
    {
        internal const string MasterDatabase = "master";
        internal const string ModelDatabase = "sqlserver_model";
        /// <summary>
        /// This is a fixed version string, whereas SQL Server reports the build actually installed.
        /// </summary>
        internal const string ProductVersion = "13.0.4001.0";
        internal static readonly byte[] SaSid = { 1 };

        private static readonly string[] HiddenDatabases = { "postgres", "template0", "template1", ModelDatabase };

        private readonly NpgsqlConnectionStringBuilder _Admin;
        private readonly string _SaPassword;
        private readonly object _Lock = new object();
        private bool _Initialized;
        /// <summary>
        /// Session ids start at 51 and only ever grow, while SQL Server reuses the ids of closed
        /// sessions.
        /// </summary>
        private int _NextSessionId = 51;

        public PostgresQueryEngine(string postgresConnectionString, string saPassword)
        {
            _Admin = new NpgsqlConnectionStringBuilder(postgresConnectionString);
            _SaPassword = saPassword;
        }

        /// <summary>The connection string of a PostgreSQL database, without pooling so a closed session leaves the database free to drop.</summary>
        internal string ConnectionString(string database)
        {
            return new NpgsqlConnectionStringBuilder(_Admin.ConnectionString)
            {
                Database = database,
                Pooling = false,
                SearchPath = "dbo,public",
                CommandTimeout = 0,
                Enlist = false,
                IncludeErrorDetail = true
            }.ConnectionString;
        }

        internal NpgsqlConnection Open(string database)
        {
            var connection = new NpgsqlConnection(ConnectionString(database));
            connection.Open();
            return connection;
        }

        internal NpgsqlConnection OpenAdmin()
        {
            return Open(string.IsNullOrEmpty(_Admin.Database) ? "postgres" : _Admin.Database);
        }

        internal int NextSessionId()
        {
            lock (_Lock)
            {
                return _NextSessionId++;
            }
        }

        public ISession Login(string userName, string password, string database, string hostName, string applicationName)
        {
            EnsureInitialized();
            var login = FindLogin(userName);
            // A Windows login (type U) never passes this check, since the stub has no Windows
            // authentication as SQL Server does.
            if (login == null || login.Type != "S" || login.IsDisabled || !VerifyPassword(password ?? string.Empty, login.PasswordHash))
            {
                throw new LoginFailedException(new Message { Number = 18456, Class = 14, State = 1, Text = $"Login failed for user '{userName}'." });
            }

            string requested = string.IsNullOrEmpty(database) ? login.DefaultDatabase : database;
            string resolved = ResolveDatabase(requested);
            if (resolved == null || (!login.IsSysadmin && resolved != MasterDatabase && !HasUser(resolved, login.Sid)))
            {
                throw new LoginFailedException(new Message { Number = 4060, Class = 11, State = 1, Text = $"Cannot open database \"{requested}\" requested by the login. The login failed." });
            }

            return new PostgresSession(this, login, resolved, hostName ?? string.Empty, applicationName ?? string.Empty);
        }

        private void EnsureInitialized()
        {
            lock (_Lock)
            {
                if (_Initialized)
                {
                    return;
                }

                using (var admin = OpenAdmin())
                {
                    var existing = new HashSet<string>(Query(admin, "SELECT datname FROM pg_database").Select(row => (string)row[0]));
                    if (existing.Contains(ModelDatabase))
                    {
                        Execute(admin, $"DROP DATABASE \"{ModelDatabase}\"");
                    }

                    Execute(admin, $"CREATE DATABASE \"{ModelDatabase}\" TEMPLATE template0 ENCODING 'UTF8'");
                    using (var model = Open(ModelDatabase))
                    {
                        Execute(model, Catalog.ModelScript);
                    }

                    if (!existing.Contains(MasterDatabase))
                    {
                        Execute(admin, $"CREATE DATABASE \"{MasterDatabase}\" TEMPLATE \"{ModelDatabase}\"");
                    }
                }

                using (var master = Open(MasterDatabase))
                {
                    Execute(master, Catalog.MasterScript);
                    Execute(master, "INSERT INTO tsql.logins (principal_id, name, sid, type, password_hash, is_sysadmin) VALUES (1, 'sa', @sid, 'S', @hash, true) " +
                                    "ON CONFLICT (principal_id) DO UPDATE SET password_hash = EXCLUDED.password_hash",
                            ("sid", SaSid), ("hash", HashPassword(_SaPassword)));
                    Execute(master, "SELECT setval(pg_get_serial_sequence('tsql.logins', 'principal_id'), greatest(256, (SELECT max(principal_id) FROM tsql.logins)))");
                }

                _Initialized = true;
            }
        }

        internal sealed class LoginRecord
        {
            public int PrincipalId;
            public string Name;
            public byte[] Sid;
            public string Type;
            public string PasswordHash;
            public bool IsSysadmin;
            public bool IsDisabled;
            public string DefaultDatabase;
        }

        internal LoginRecord FindLogin(string name)
        {
            using (var master = Open(MasterDatabase))
            {
                var row = Query(master, "SELECT principal_id, name, sid, type, password_hash, is_sysadmin, is_disabled, default_database FROM tsql.logins WHERE lower(name) = lower(@name)", ("name", name ?? string.Empty)).FirstOrDefault();
                return row == null ? null : new LoginRecord
                {
                    PrincipalId = (int)row[0],
                    Name = (string)row[1],
                    Sid = (byte[])row[2],
                    Type = (string)row[3],
                    PasswordHash = row[4] as string,
                    IsSysadmin = (bool)row[5],
                    IsDisabled = (bool)row[6],
                    DefaultDatabase = (string)row[7]
                };
            }
        }

        internal IList<LoginRecord> AllLogins()
        {
            using (var master = Open(MasterDatabase))
            {
                return Query(master, "SELECT principal_id, name, sid, type, is_sysadmin, is_disabled, default_database FROM tsql.logins ORDER BY principal_id")
                    .Select(row => new LoginRecord { PrincipalId = (int)row[0], Name = (string)row[1], Sid = (byte[])row[2], Type = (string)row[3], IsSysadmin = (bool)row[4], IsDisabled = (bool)row[5], DefaultDatabase = (string)row[6] })
                    .ToList();
            }
        }

        /// <summary>CREATE LOGIN: a SQL login with a password, or a Windows login (type U) that cannot log in here.</summary>
        internal void CreateLogin(string name, string password, bool windows, string defaultDatabase)
        {
            if (FindLogin(name) != null)
            {
                throw new TSqlException(15025, $"The server principal '{name}' already exists.");
            }

            using (var master = Open(MasterDatabase))
            {
                // Any password is stored as given, because the stub applies no password policy,
                // whereas SQL Server's CREATE LOGIN by default checks the Windows password policy.
                Execute(master, "INSERT INTO tsql.logins (name, sid, type, password_hash, default_database) VALUES (@name, @sid, @type, @hash, @db)",
                        ("name", name), ("sid", Guid.NewGuid().ToByteArray()), ("type", windows ? "U" : "S"), ("hash", windows ? (object)DBNull.Value : HashPassword(password ?? string.Empty)), ("db", defaultDatabase ?? MasterDatabase));
            }
        }

        internal void AlterLoginPassword(string name, string password)
        {
            using (var master = Open(MasterDatabase))
            {
                if (Execute(master, "UPDATE tsql.logins SET password_hash = @hash, modify_date = LOCALTIMESTAMP WHERE lower(name) = lower(@name)", ("name", name), ("hash", HashPassword(password ?? string.Empty))) == 0)
                {
                    throw new TSqlException(15151, $"Cannot alter the login '{name}', because it does not exist or you do not have permission.");
                }
            }
        }

        internal void DropLogin(string name)
        {
            using (var master = Open(MasterDatabase))
            {
                if (Execute(master, "DELETE FROM tsql.logins WHERE lower(name) = lower(@name) AND principal_id <> 1", ("name", name)) == 0)
                {
                    throw new TSqlException(15151, $"Cannot drop the login '{name}', because it does not exist or you do not have permission.");
                }
            }
        }

        /// <summary>The PostgreSQL name of a SQL Server database, found regardless of case; null if there is none.</summary>
        internal string ResolveDatabase(string name)
        {
            using (var admin = OpenAdmin())
            {
                // Names match regardless of case, and an exact-case match is preferred. SQL Server
                // instead compares database names by the server collation.
                return Query(admin, "SELECT datname FROM pg_database WHERE lower(datname) = lower(@name) AND NOT (datname = ANY(@hidden)) ORDER BY datname = @name DESC LIMIT 1",
                             ("name", name ?? string.Empty), ("hidden", HiddenDatabases)).Select(row => (string)row[0]).FirstOrDefault();
            }
        }

        /// <summary>The databases with their options, as sys.databases shows them.</summary>
        internal IList<object[]> DatabaseRows()
        {
            Dictionary<string, object[]> options;
            using (var master = Open(MasterDatabase))
            {
                options = Query(master, "SELECT name, compatibility_level, recovery_model, snapshot_isolation, read_committed_snapshot, user_access, owner_sid FROM tsql.databases")
                    .ToDictionary(row => (string)row[0], StringComparer.OrdinalIgnoreCase);
            }

            using (var admin = OpenAdmin())
            {
                // Only PostgreSQL databases are listed, so unlike SQL Server there are no tempdb,
                // model or msdb rows unless databases of those names exist. The create date is the
                // modification time of the database's PG_VERSION file, or the current time when
                // that cannot be read, not a stored creation time.
                return Query(admin, "SELECT datname, oid::int, (pg_stat_file('base/' || oid || '/PG_VERSION', true)).modification::timestamp FROM pg_database WHERE NOT (datname = ANY(@hidden)) ORDER BY oid", ("hidden", HiddenDatabases))
                    .Select(row =>
                    {
                        options.TryGetValue((string)row[0], out var o);
                        return new[] { row[0], row[1], o?[1] ?? (short)130, o?[2] ?? "SIMPLE", o?[3] ?? false, o?[4] ?? false, o?[5] ?? "MULTI_USER", o?[6] ?? SaSid, row[2] is DateTime ? row[2] : DateTime.Now };
                    }).ToList();
            }
        }

        internal void CreateDatabase(string name, byte[] ownerSid)
        {
            if (ResolveDatabase(name) != null)
            {
                throw new TSqlException(1801, $"Database '{name}' already exists. Choose a different database name.");
            }

            // SQL Server accepts database names of up to 128 characters, but the stub rejects more
            // than 63, PostgreSQL's identifier limit, with error 103, and only after the existence
            // check.
            if (name.Length > 63)
            {
                throw new TSqlException(103, $"The identifier that starts with '{name.Substring(0, 63)}' is too long.", 15, 4);
            }

            using (var admin = OpenAdmin())
            {
                Execute(admin, $"CREATE DATABASE {Translator.QuoteName(name)} TEMPLATE \"{ModelDatabase}\"");
            }

            using (var master = Open(MasterDatabase))
            {
                Execute(master, "INSERT INTO tsql.databases (name, owner_sid) VALUES (@name, @sid) ON CONFLICT (name) DO UPDATE SET compatibility_level = 130, owner_sid = EXCLUDED.owner_sid",
                        ("name", name), ("sid", ownerSid));
            }
        }

        internal void DropDatabase(string name)
        {
            string resolved = ResolveDatabase(name) ?? throw new TSqlException(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.", 11);
            // Only master counts as a system database here, while SQL Server also refuses to drop
            // model, msdb and tempdb.
            if (resolved == MasterDatabase)
            {
                throw new TSqlException(3708, $"Cannot drop the database '{name}' because it is a system database.");
            }

            using (var admin = OpenAdmin())
            {
                try
                {
                    Execute(admin, $"DROP DATABASE {Translator.QuoteName(resolved)}");
                }
                catch (PostgresException ex) when (ex.SqlState == PostgresErrorCodes.ObjectInUse)
                {
                    throw new TSqlException(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
                }
            }

            using (var master = Open(MasterDatabase))
            {
                Execute(master, "DELETE FROM tsql.databases WHERE lower(name) = lower(@name)", ("name", resolved));
            }
        }

        /// <summary>ALTER DATABASE ... SET: records the option; SINGLE_USER WITH ROLLBACK IMMEDIATE ends the other sessions in it.</summary>
        internal void SetDatabaseOption(string database, string column, object value, bool rollbackImmediate, int ownBackend)
        {
            using (var master = Open(MasterDatabase))
            {
                Execute(master, $"INSERT INTO tsql.databases (name) VALUES (@name) ON CONFLICT (name) DO NOTHING", ("name", database));
                if (column != null)
                {
                    Execute(master, $"UPDATE tsql.databases SET {column} = @value WHERE name = @name", ("name", database), ("value", value));
                }
            }

            if (rollbackImmediate)
            {
                using (var admin = OpenAdmin())
                {
                    Execute(admin, "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @name AND pid <> @own AND pid <> pg_backend_pid()", ("name", database), ("own", ownBackend));
                }
            }
        }

        private bool HasUser(string database, byte[] sid)
        {
            using (var connection = Open(database))
            {
                return Query(connection, "SELECT 1 FROM tsql.principals WHERE sid = @sid", ("sid", sid)).Any();
            }
        }

        internal static string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return Convert.ToHexString(salt) + ":" + Convert.ToHexString(Hash(salt, password));
        }

        private static bool VerifyPassword(string password, string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return false;
            }

            var parts = stored.Split(':');
            return CryptographicOperations.FixedTimeEquals(Hash(Convert.FromHexString(parts[0]), password), Convert.FromHexString(parts[1]));
        }

        private static byte[] Hash(byte[] salt, string password)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        internal static int Execute(NpgsqlConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = new NpgsqlCommand(sql, connection))
            {
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }

                return command.ExecuteNonQuery();
            }
        }

        internal static List<object[]> Query(NpgsqlConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = new NpgsqlCommand(sql, connection))
            {
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }

                var rows = new List<object[]>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }

                return rows;
            }
        }
    }
}
