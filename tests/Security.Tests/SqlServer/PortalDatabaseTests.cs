/*
 * Each test installs its own database by name through the shared fixture, then works on it through
 * DatabaseService: raw SqlCommands for the installer's results, an EF6 context for entities, and
 * the monitor and index defragmentation for background jobs. Distinct database names keep the
 * tests from seeing each other's data. One static DiagnosticsTestEnvironment supplies the
 * configuration for every diagnostics and issue service built here.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Installer;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Portal.Code;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.SqlServer
{
    /// <summary>
    /// The portal's database jobs against the SQL Server stand-in: the installer's database set-up,
    /// the database service with an EF6 context, and the monitor's queries.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class PortalDatabaseTests
    {
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private readonly SqlServerFixture _Fixture;

        private readonly SqlConnectionStringBuilder _Server;

        public PortalDatabaseTests(SqlServerFixture server)
        {
            _Fixture = server;
            // The parsed connection string gives the server address, reused for the wrong-password
            // login below.
            _Server = new SqlConnectionStringBuilder(server.ConnectionString);
            SqlServerFixture.ClearAmbientTransactions();
        }

        /// <summary>
        /// Overriding the fill-grade notification with a completed task keeps the monitor from
        /// sending anything during the test.
        /// </summary>
        private sealed class Monitor : DatabaseMonitor
        {
            public Monitor(IDatabaseService database, IDatabaseConfiguration configuration)
                : base(database, new IssueService(TestEnvironment.ConfigurationManager), configuration, new DiagnosticsService(TestEnvironment.ConfigurationManager)) { }

            protected override Task SendDatabaseFillGradeNotification(DatabaseFillGradeModel model) => Task.CompletedTask;
        }

        /// <summary>
        /// A progress list, when given, collects each CurrentAction the installer reports; with
        /// null no handler is attached.
        /// </summary>
        private IConfigurationManager InstallPortalDatabase(string databaseName, List<string> progress = null) =>
            _Fixture.InstallPortalDatabase(databaseName, progress == null ? null : new EventHandler<DatabaseUpdateProgressEventArgs>((sender, e) => progress.Add(e.CurrentAction)));

        [Fact]
        public void InstallerCreatesTheDatabaseAndItsLoginAndASecondRunFindsItCurrent()
        {
            var progress = new List<string>();
            IConfigurationManager portal = InstallPortalDatabase("PortalSetup", progress);

            // The first run must both create the database and update it to 12.3.3.
            Assert.Contains("Creating database", progress);
            Assert.Contains("Updating database to version 12.3.3", progress);
            using (SqlConnection connection = new DatabaseService(portal, new DiagnosticsService(TestEnvironment.ConfigurationManager)).CreateConnection())
            using (var command = new SqlCommand("SELECT value FROM sys.fn_listextendedproperty (@name, null, null, null, null, null, default)", connection))
            {
                command.Parameters.AddWithValue("@name", "AddressSynchronizationDBVersion");
                // The version is read from the database's extended property
                // AddressSynchronizationDBVersion; a missing property yields null, which fails the
                // comparison.
                Assert.Equal("12.3.3", command.ExecuteScalar()?.ToString());
                command.CommandText = "SELECT COUNT(*) FROM DataReplication.Artefact";
                // The DataReplication.Artefact table must exist and be empty right after
                // installation.
                Assert.Equal(0, (int)command.ExecuteScalar());
            }

            progress.Clear();
            // Running again on the same name must neither create nor update.
            InstallPortalDatabase("PortalSetup", progress);
            Assert.DoesNotContain("Creating database", progress);
            Assert.DoesNotContain(progress, action => action.StartsWith("Updating database to version", StringComparison.Ordinal));

            // Pooling is off so the attempt opens its own connection; the login with the wrong
            // password must be refused with SqlException number 18456.
            var wrongPassword = new SqlConnectionStringBuilder { DataSource = _Server.DataSource, UserID = "PortalSetupLogin", Password = "wrong", Pooling = false };
            Assert.Equal(18456, Assert.Throws<SqlException>(() => new SqlConnection(wrongPassword.ConnectionString).Open()).Number);
        }

        [Fact]
        public void DatabaseServiceContextSavesAndQueriesEntities()
        {
            var service = new DatabaseService(InstallPortalDatabase("PortalEntities"), new DiagnosticsService(TestEnvironment.ConfigurationManager));

            using (var context = service.CreateDbContext<MailReplyDataContext>())
            {
                // folder-1 gets two rows, with 1 and 3 replies used, so the query below has a
                // maximum to pick.
                context.ReplyLimits.Add(new ReplyLimit { Id = "folder-1", ExternalAddress = "a@example.org", RepliesUsed = 1 });
                context.ReplyLimits.Add(new ReplyLimit { Id = "folder-1", ExternalAddress = "b@example.org", RepliesUsed = 3 });
                context.ReplyLimits.Add(new ReplyLimit { Id = "folder-2", ExternalAddress = "c@example.org", RepliesUsed = 5 });
                context.SaveChanges();
            }

            using (var context = service.CreateDbContext<MailReplyDataContext>())
            {
                ReplyLimit most = context.ReplyLimits.Where(limit => limit.Id == "folder-1").OrderByDescending(limit => limit.RepliesUsed).First();
                Assert.Equal("b@example.org", most.ExternalAddress);
                most.RepliesUsed++;
                context.SaveChanges();
                // AsNoTracking queries the database again instead of returning the tracked entity,
                // so 4 proves the increment was saved.
                Assert.Equal(4, context.ReplyLimits.AsNoTracking().Single(limit => limit.ExternalAddress == "b@example.org").RepliesUsed);
            }
        }

        [Fact]
        public void MonitorFindsTheConnectionWorking()
        {
            IConfigurationManager portal = InstallPortalDatabase("PortalMonitor");
            var service = new DatabaseService(portal, new DiagnosticsService(TestEnvironment.ConfigurationManager));
            // The manager's Lazy throws if its Value is ever read; the service Lazy hands back the
            // same service the monitor uses.
            var monitor = new Monitor(service, new DatabaseConfiguration(portal, new Lazy<IDatabaseManager>(() => throw new NotSupportedException()), new Lazy<IDatabaseService>(() => service)));
            using (var restored = new ManualResetEventSlim())
            {
                // The handler is attached before Initialize, so a restore raised at once is not
                // missed; the wait allows up to 30 seconds.
                monitor.ConnectionRestored += (sender, e) => restored.Set();
                monitor.Initialize("DataReplication.Artefact");

                Assert.True(restored.Wait(TimeSpan.FromSeconds(30)));
                Assert.True(monitor.IsConnectionOk);
            }
        }
        [Fact]
        public void IndexDefragmentationRunsItsQueriesAndRetriesAfterAFailure()
        {
            var service = new DatabaseService(InstallPortalDatabase("PortalIndexes"), new DiagnosticsService(TestEnvironment.ConfigurationManager));
            var working = new InfiniTec.Diagnostics.Trace("Tests.IndexDefragmentation.Working");
            var failing = new InfiniTec.Diagnostics.Trace("Tests.IndexDefragmentation.Failing");
            var workingWarnings = new StringWriter();
            var failingWarnings = new StringWriter();
            // At Warning level only warnings and worse reach the writers, so an empty log means
            // the run reported no problem.
            working.Source.Switch.Level = failing.Source.Switch.Level = System.Diagnostics.SourceLevels.Warning;
            // The runs trace on their own threads: the writers are synchronised (on themselves) and read under that lock.
            TextWriter workingLog = TextWriter.Synchronized(workingWarnings), failingLog = TextWriter.Synchronized(failingWarnings);
            working.Source.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(workingLog));
            failing.Source.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(failingLog));

            // The constructors start the runs; the objects are not kept, and the test watches only
            // their traces.
            new IndexDefragmentation(working, service);
            // Port 1 on loopback with a one-second connect timeout makes the failing run's
            // connection fail fast.
            new IndexDefragmentation(failing, new DatabaseService(SqlServerFixture.WriteConnectionString("Data Source=127.0.0.1,1;Initial Catalog=None;User ID=none;Password=none;Connect Timeout=1"), new DiagnosticsService(TestEnvironment.ConfigurationManager)));

            // Waits up to 30 seconds for the failing run's retry warning.
            Assert.True(SpinWait.SpinUntil(() => { lock (failingLog) return failingWarnings.ToString().Contains("Retrying in a few hours"); }, TimeSpan.FromSeconds(30)));
            // The working run gets two more seconds to write any warning before its log is checked
            // to be empty.
            Thread.Sleep(TimeSpan.FromSeconds(2));
            lock (workingLog)
                Assert.Equal(string.Empty, workingWarnings.ToString());
        }
    }
}
