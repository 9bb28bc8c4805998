/*
 * Runs the file synchronization program "016" as a separate mono process and checks its whole life
 * cycle against a real database. The test seeds two stored files with their scan schedules, copies
 * the program's build into a fresh temporary folder, and writes a generated WebPortal.config into
 * App_Data. It then reads the console banner and polls the program's log and the database. It
 * checks that the scan empties the schedules, removes the infected file, keeps the clean one and
 * queues the scan results for replication. Rewriting the config must restart synchronization, and
 * pressing Enter must end the process with exit code 0.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.FileSynchronization
{
    /// <summary>
    /// 016 as its Program starts it (Service&lt;SynchronizationService&gt; with -console), from a copy of its
    /// build in a temporary folder whose App_Data holds the WebPortal.config, over the SQL Server stand-in:
    /// its life cycle, and the scheduled malware scan whose results the other roles pull.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class SynchronizationServiceTests
    {
        /// <summary>
        /// Marks each synchronization start in the log: it appears once after launch and a second
        /// time after the config is replaced.
        /// </summary>
        private const string SynchronizationStarted = "Starting operation Synchronizing with other roles";

        /// <summary>
        /// The standard EICAR antivirus test string, which the scan is expected to flag, so its
        /// stored folder gets removed.
        /// </summary>
        private static readonly byte[] Eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

        private readonly SqlServerFixture _Fixture;

        public SynchronizationServiceTests(SqlServerFixture server)
        {
            _Fixture = server;
            // xUnit builds a new instance for every test, so this clearing runs before each test
            // in the class.
            SqlServerFixture.ClearAmbientTransactions();
        }

        /// <summary>
        /// Fills the template: root holds the logs folder, files is the local storage directory,
        /// and lifeTime is a TimeSpan such as "14.00:00:00" (14 days) for defaultFileLifeTime.
        /// Debug logging is enabled for the FileSynchronization category.
        /// </summary>
        private static string Config(string root, string files, string connectionString, string lifeTime) => $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""brarebex.evdador.diagnostics"" type=""Brarebex.EvdaDor.Diagnostics.DiagnosticsConfigurationSection, Brarebex.EvdaDor"" />
    <section name=""brarebex.evdador.webportal"" type=""Brarebex.EvdaDor.WebPortal.WebPortalRoleConfigurationSection, Brarebex.EvdaDor.Portal.Common"" />
    <section name=""portal.code.storageservice"" type=""Brarebex.EvdaDor.Portal.StorageServiceConfigurationSection, Brarebex.EvdaDor.Portal.Common"" />
    <section name=""brarebex.evdador.security.securedataservice"" type=""Brarebex.EvdaDor.Security.SecureDataServiceConfigurationSection, Brarebex.EvdaDor"" />
  </configSections>
  <brarebex.evdador.security.securedataservice><encryptionSettings password=""master secret"" /></brarebex.evdador.security.securedataservice>
  <connectionStrings><add name=""Database"" connectionString=""{connectionString}"" /></connectionStrings>
  <brarebex.evdador.diagnostics logFile=""{root}/logs/FileSynchronization.log"">
    <logCategories><category name=""Brarebex.EvdaDor.Portal.FileSynchronization"" isDebugLogEnabled=""true"" /></logCategories>
  </brarebex.evdador.diagnostics>
  <brarebex.evdador.webportal><features defaultFileLifeTime=""{lifeTime}"" /></brarebex.evdador.webportal>
  <portal.code.storageservice><storage><localDirectory roleId=""FileSynchronization"" path=""{files}"" /></storage></portal.code.storageservice>
</configuration>";

        /// <summary>
        /// Returns 0 while the log does not exist yet, because the service may not have written its
        /// first line; otherwise it counts non-overlapping literal occurrences.
        /// </summary>
        private static int CountInLog(string log, string text)
        {
            if (!File.Exists(log))
            {
                return 0;
            }

            // FileShare.ReadWrite and Delete let the test open the log while the running service
            // still holds it open for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                // Regex.Escape makes the text match literally, so characters such as '.' are not
                // treated as patterns.
                return Regex.Matches(reader.ReadToEnd(), Regex.Escape(text)).Count;
            }
        }

        /// <summary>
        /// Polls done every 250 ms and returns true as soon as it holds, or false once 60 seconds
        /// pass; a condition that is already true returns without sleeping.
        /// </summary>
        internal static bool WaitFor(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(60); !done(); Thread.Sleep(250))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
            }

            return true;
        }

        [Fact]
        public async Task ServiceScansDueFilesReplicatesTheResultsRestartsWhenWebPortalConfigChangesAndStopsOnEnter()
        {
            // The portal's database, its stored files and their scan schedule, as the portal's upload leaves them.
            var services = new FileSynchronizationTests.Services(_Fixture, "FileSyncLifeCycle");
            // Seed 7 makes the 32-byte key the same on every run.
            byte[] key = new byte[32];
            new Random(7).NextBytes(key);
            await services.StoreAsync("EICAR001", Eicar, key);
            await services.StoreAsync("CLEAN001", Encoding.UTF8.GetBytes("Quarterly report"), key);
            using (LargeFileDataContext context = services.Database.CreateDbContext<LargeFileDataContext>())
            {
                foreach (string id in new[] { "EICAR001", "CLEAN001" })
                {
                    // Each schedule carries the key protected through SecureData, with manual
                    // scheduling and release from quarantine set.
                    context.AVScanSchedules.Add(new AVScanSchedule { FolderId = id, Created = DateTime.Now, EncryptionKey = services.SecureData.Protect(key), ReleaseFromQuarantine = true, IsManuallyScheduled = true });
                }

                await context.SaveChangesAsync();
            }

            var server = new SqlConnectionStringBuilder(_Fixture.ConnectionString);
            // Only the data source comes from the fixture; the catalog and login are those of the
            // FileSyncLifeCycle database created above.
            string connectionString = $"Data Source={server.DataSource};Initial Catalog=FileSyncLifeCycle;User ID=FileSyncLifeCycleLogin;Password=Portal-Pa55";
            string root = Path.Combine(Path.GetTempPath(), "filesync-service-" + Guid.NewGuid().ToString("N"));
            var build = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The last two folder names of the test's own output, for example a configuration
            // folder and a target folder, select the matching output folder of the 016 project.
            string programBuild = Path.Combine(build.FullName, "..", "..", "..", "..", "..", "016_BrarebexEvdaDorPortalFileSynchro", "bin", build.Parent.Name, build.Name);
            foreach (string file in Directory.GetFiles(programBuild, "*", SearchOption.AllDirectories))
            {
                // Cutting programBuild plus its separator keeps each file's relative path, so the
                // layout is rebuilt under root/bin.
                string target = Path.Combine(root, "bin", file.Substring(programBuild.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            string config = Path.Combine(root, "App_Data", "WebPortal.config");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            // Starts with a 14-day lifetime so the later change to 7 days can be found in the
            // temporary config.
            File.WriteAllText(config, Config(root, services.Root, connectionString, "14.00:00:00"));
            // SynchronizationServiceDiagnosticsService writes its own log name into the configured log folder.
            string log = Path.Combine(root, "logs", "EvdaDor File Synchronization.log");
            // With -console the program stays in the foreground and stops on Enter; standard input
            // and output are redirected so the test can read the banner and send that Enter.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(root, "bin", "Brarebex.EvdaDor.Portal.FileSynchronization.exe")}\" -console")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.Combine(root, "bin")
            };
            // Points Mono's event log at a folder under root, so event log writes land there and
            // are deleted with it.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(root, "eventlog");

            using (Process process = Process.Start(start))
            {
                try
                {
                    Task<string> firstLine = process.StandardOutput.ReadLineAsync();
                    Assert.True(firstLine.Wait(TimeSpan.FromSeconds(60)));
                    Assert.EndsWith("is running. Press Enter or Ctrl+C to stop.", firstLine.Result);
                    // Exactly one start is expected at this point; a second one would mean an
                    // unexpected restart.
                    Assert.True(WaitFor(() => CountInLog(log, SynchronizationStarted) == 1));

                    // The scan has run once every schedule row is gone.
                    Assert.Empty(await services.WaitForAsync(c => c.AVScanSchedules.ToListAsync(), rows => rows.Count == 0));
                    LargeFileInfo clean = Assert.Single(await services.Storage.EnumerateFilesAsync());
                    Assert.Equal("CLEAN001", clean.Id);
                    // The clean file is no longer quarantined because its schedule asked for
                    // release from quarantine.
                    Assert.False(clean.IsQuarantined);
                    Assert.False(Directory.Exists(Path.Combine(services.Root, "EICAR001")));
                    List<TransportableArtefact> results = null;
                    // The list is captured inside the poll, so the assertions below check the two
                    // artefacts, one per scanned file, that satisfied it.
                    Assert.True(WaitFor(() => (results = services.Replication.GetPendingArtifacts(10).ToList()).Count == 2));
                    Assert.All(results, result => Assert.Contains(nameof(AntiVirusScanResultReplicationArtefact), result.Data));

                    // Saved as an editor does: written beside it, then renamed over it.
                    File.WriteAllText(config + ".new", Config(root, services.Root, connectionString, "7.00:00:00"));
                    // File.Replace renames the new file over the old one, the way an editor saves,
                    // and the service must notice this and restart synchronization.
                    File.Replace(config + ".new", config, null);

                    Assert.True(WaitFor(() => CountInLog(log, SynchronizationStarted) == 2));
                    // The restarted service writes its temporary config under App_Data, and that
                    // config must carry the new 7-day lifetime.
                    Assert.Contains("7.00:00:00", File.ReadAllText(Path.Combine(root, "App_Data", "EvdaDorSynchronizationService Temporary.Config")));

                    // An empty line acts as the Enter the banner asks for.
                    process.StandardInput.WriteLine();
                    Assert.True(process.WaitForExit(30000));
                    Assert.Equal(0, process.ExitCode);
                }
                finally
                {
                    // A still-running process would keep the copied binaries and the log open, so
                    // it is killed before the folder is removed.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }

                    Directory.Delete(root, true);
                }
            }
        }
    }
}
