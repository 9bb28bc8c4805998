using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Installer;
using Portal.Code;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.SqlServer
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer/sqlserver.sh) in a folder of the test run and
    /// stops it, with its PostgreSQL, when the tests of the collection are done.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private static readonly string Script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "SqlServer", "sqlserver.sh"));

        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "security-tests-sqlserver-" + Guid.NewGuid().ToString("N"));

        public SqlServerFixture()
        {
            ConnectionString = Run("start").Trim();
        }

        /// <summary>The connection string of the stand-in's sa login, without a database.</summary>
        public string ConnectionString { get; }

        public void Dispose()
        {
            Run("stop");
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// Creates a portal database with its own login as the setup does (WebPortalDatabaseManager), and
        /// returns a configuration whose "Database" connection string uses that login.
        /// </summary>
        public IConfigurationManager InstallPortalDatabase(string databaseName, EventHandler<DatabaseUpdateProgressEventArgs> progress = null)
        {
            var server = new SqlConnectionStringBuilder(ConnectionString);
            var manager = new WebPortalDatabaseManager
            {
                NewSettings = new DatabaseSettings { ServerName = server.DataSource, DatabaseName = databaseName, UserName = databaseName + "Login", Password = "Portal-Pa55" }
            };
            if (progress != null)
            {
                manager.UpdateProgressChanged += progress;
            }

            manager.CreateDatabase(new DatabaseAuthentication(DatabaseAuthenticationType.EvdaDorSql) { Username = server.UserID, Password = server.Password }, false);
            return WriteConnectionString($"Data Source={server.DataSource};Initial Catalog={databaseName};User ID={databaseName}Login;Password=Portal-Pa55");
        }

        /// <summary>A configuration whose "Database" connection string is the given one.</summary>
        public static IConfigurationManager WriteConnectionString(string connectionString) =>
            new DiagnosticsTestEnvironment($"<connectionStrings><add name=\"Database\" connectionString=\"{connectionString}\" /></connectionStrings>").ConfigurationManager;

        /// <summary>
        /// Clears a completed TransactionScope left as the ambient transaction of the process's threads.
        /// Mono's WCF transaction channels complete their TransactionScope without disposing it, and
        /// SqlClient then enlists the connections of those threads in it (transaction manager requests
        /// the stand-in refuses) or refuses to open them ("The current TransactionScope is already complete").
        /// </summary>
        public static void ClearAmbientTransactions()
        {
            // Mono keeps the ambient transaction in a [ThreadStatic] field; there is none on .NET.
            FieldInfo ambient = typeof(Transaction).GetField("ambient", BindingFlags.NonPublic | BindingFlags.Static);
            if (ambient == null)
            {
                return;
            }

            ambient.SetValue(null, null);
            // Occupies as many pool threads at once as the process has threads, so that each pool
            // thread clears its own field.
            int threads = Process.GetCurrentProcess().Threads.Count;
            ThreadPool.GetMinThreads(out int minWorkers, out int minCompletionPorts);
            ThreadPool.SetMinThreads(Math.Max(minWorkers, threads), minCompletionPorts);
            using (var barrier = new Barrier(threads))
            {
                Task.WaitAll(Enumerable.Range(0, threads).Select(_ => Task.Factory.StartNew(() =>
                {
                    ambient.SetValue(null, null);
                    barrier.SignalAndWait(TimeSpan.FromSeconds(1));
                }, TaskCreationOptions.DenyChildAttach)).ToArray());
            }

            ThreadPool.SetMinThreads(minWorkers, minCompletionPorts);
        }

        private string Run(string command)
        {
            var start = new ProcessStartInfo("bash", $"\"{Script}\" {command} \"{_Folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"sqlserver.sh {command} failed: {error}");
                }

                return output;
            }
        }
    }

    [CollectionDefinition(Name)]
    public sealed class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
        public const string Name = "SQL Server stand-in";
    }
}
