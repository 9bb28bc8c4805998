/*
 * Exercises DatabaseConfiguration, DatabaseService and DatabaseMonitor against a connection string
 * written to a temporary configuration file, each test creating and deleting its own file. The
 * configuration reads and rewrites the parts of the string, the service builds Entity Framework
 * contexts from it, and the monitor turns connection failures into a single issue. Failures to
 * reach the server are part of what is checked.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Security.Tests.Diagnostics;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.Data
{
    // SQL Server cannot be had here: these tests take the paths that need no server. The stored
    // connection string points at a closed port on 127.0.0.1, so opening it fails at once.
    public class DatabaseTests
    {
        /// <summary>
        /// Shared by every test for the DiagnosticsService and IssueService instances.
        /// </summary>
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        /// <summary>
        /// Fill-grade notifications complete at once without sending anything.
        /// </summary>
        private sealed class Monitor : DatabaseMonitor
        {
            public Monitor(IDatabaseService database, IIssueService issues, IDatabaseConfiguration configuration) : base(database, issues, configuration, new DiagnosticsService(TestEnvironment.ConfigurationManager)) { }
            protected override Task SendDatabaseFillGradeNotification(DatabaseFillGradeModel model) => Task.CompletedTask;
        }

        /// <summary>
        /// A context without entity sets, used only to read the connection string the service gives
        /// it.
        /// </summary>
        public sealed class ProbeContext : DbContext
        {
            public ProbeContext(string nameOrConnectionString) : base(nameOrConnectionString) { }
        }

        /// <summary>
        /// Opens the file anew on each call, so reopening after Save shows what was written to disk
        /// rather than cached values.
        /// </summary>
        private static MappedConfigurationManager Open(string path) => new MappedConfigurationManager
        {
            Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None)
        };

        /// <summary>
        /// Connect Timeout=2 keeps a failed attempt to reach the closed port short.
        /// </summary>
        private static string WriteConfiguration(string dataSource)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <connectionStrings>\n" +
                $"    <add name=\"Database\" connectionString=\"Data Source={dataSource};Initial Catalog=Portal;User ID=portal;Password=s3cret;Connect Timeout=2\" />\n" +
                "  </connectionStrings>\n</configuration>\n");
            return path;
        }

        [Fact]
        public void ConfigurationReadsAndWritesTheStoredConnectionString()
        {
            // Puts port 1 after the comma and SQLEXPRESS after the backslash, to check that both
            // survive the split into server and instance.
            string path = WriteConfiguration(@"127.0.0.1,1\SQLEXPRESS");
            try
            {
                MappedConfigurationManager manager = Open(path);
                // Lazy, so the service is created only when the configuration first asks for it;
                // the database manager's Lazy throws, so any use of it fails the test.
                var service = new Lazy<IDatabaseService>(() => new DatabaseService(manager, new DiagnosticsService(TestEnvironment.ConfigurationManager)));
                var configuration = new DatabaseConfiguration(manager, new Lazy<IDatabaseManager>(() => throw new NotSupportedException()), service);

                Assert.Equal("Portal", configuration.DatabaseName);
                Assert.Equal("portal", configuration.UserName);

                // The server part and the instance part are reported apart; an unreachable server
                // is reported, not thrown.
                DatabaseInfo info = configuration.GetConnectionConfiguration();
                Assert.Equal("127.0.0.1,1", info.Connection.ServerName);
                Assert.Equal("SQLEXPRESS", info.Connection.InstanceName);
                Assert.Equal("s3cret", info.Connection.Password);
                // The failed connection attempt is captured in AccessException, and the call
                // itself returns normally.
                Assert.NotNull(info.AccessException);

                // No user name switches to Windows authentication; no password removes it.
                configuration.DatabaseName = "Portal2";
                configuration.UserName = null;
                configuration.Password = null;
                // Writes the changed connection string back to the temporary file.
                manager.Configuration.Save(ConfigurationSaveMode.Full);

                // Reads the string back from disk through a new manager.
                var stored = new SqlConnectionStringBuilder(Open(path).GetConnectionString("Database"));
                Assert.Equal("Portal2", stored.InitialCatalog);
                Assert.True(stored.IntegratedSecurity);
                Assert.Equal("", stored.UserID);
                Assert.Equal("", stored.Password);
                // MultipleActiveResultSets is on after saving, although the written string never
                // set it.
                Assert.True(stored.MultipleActiveResultSets);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ServiceGivesContextsTheStoredDatabaseWithMultipleActiveResultSets()
        {
            string path = WriteConfiguration("127.0.0.1,1");
            try
            {
                var service = new DatabaseService(Open(path), new DiagnosticsService(TestEnvironment.ConfigurationManager));
                using (ProbeContext context = service.CreateDbContext<ProbeContext>())
                {
                    var builder = new SqlConnectionStringBuilder(context.Database.Connection.ConnectionString);
                    Assert.Equal("Portal", builder.InitialCatalog);
                    Assert.Equal("portal", builder.UserID);
                    // Set on the context's connection although the stored string lacks it.
                    Assert.True(builder.MultipleActiveResultSets);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MonitorReportsABrokenConnectionOnceWithTheConfiguredDatabase()
        {
            string path = WriteConfiguration("127.0.0.1,1");
            try
            {
                MappedConfigurationManager manager = Open(path);
                // Both dependencies throw when used, so the test fails if the monitor path reaches
                // them.
                var configuration = new DatabaseConfiguration(manager, new Lazy<IDatabaseManager>(() => throw new NotSupportedException()), new Lazy<IDatabaseService>(() => throw new NotSupportedException()));
                var issues = new IssueService(TestEnvironment.ConfigurationManager);
                var monitor = new Monitor(new DatabaseService(manager, new DiagnosticsService(TestEnvironment.ConfigurationManager)), issues, configuration);

                monitor.ReportBrokenConnection(new InvalidOperationException("gone"));
                // Reported twice with different exceptions, yet the issue list must still hold one
                // entry.
                monitor.ReportBrokenConnection(new InvalidOperationException("still gone"));

                Assert.False(monitor.IsConnectionOk);
                IssueEntry entry = Assert.Single(issues.GetIssues());
                Assert.Equal(IssueStatus.Unhealthy, entry.Status);
                IIssue issue = entry.Issue;
                Assert.Equal(Severity.Error, issue.Severity);
                string text = null;
                // The issue hands its format string and arguments to the callback, which formats
                // them here.
                issue.Format((format, args) => text = string.Format(format, args));
                // The database and server come from Initial Catalog and Data Source in the stored
                // string.
                Assert.Equal("The database 'Portal' on the server '127.0.0.1,1' cannot be reached.", text);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
