/*
 * Checks that DiagnosticsService, built on a DiagnosticsTestEnvironment that supplies its
 * configuration section, routes trace output by category and can move its debug log. Each test
 * keeps the same order: construct the service, Initialize it with an event log and a default log
 * file name, register Trace objects under display names, and only then write entries or change the
 * log path. The LogPath assertion shows that the {folder} placeholder in the section's logFile
 * resolves to the environment's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brarebex.Diagnostics;
using Brarebex.EvdaDor.Diagnostics;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.Diagnostics
{
    public class DiagnosticsServiceTests
    {
        /// <summary>
        /// Two configured categories, one with the debug log on and one with it off, and a log file
        /// inside a logs subfolder of the test folder.
        /// </summary>
        private const string Sections =
            "<brarebex.evdador.diagnostics logFile=\"{folder}/logs/FileSync.log\"><logCategories>" +
            "<category name=\"Brarebex.EvdaDor.Portal.FileSynchronization\" isDebugLogEnabled=\"true\" />" +
            "<category name=\"Tests.Quiet\" isDebugLogEnabled=\"false\" />" +
            "</logCategories></brarebex.evdador.diagnostics>";

        // As 016's SynchronizationService starts it: Initialize with the event log of the role, then its trace category.
        [Fact]
        public void RegisteredCategoriesWriteToTheDebugLogAndTheEventLog()
        {
            using (var environment = new DiagnosticsTestEnvironment(Sections))
            {
                // The configured log file sits in this subfolder, so the folder is created before
                // the service starts writing to it.
                Directory.CreateDirectory(Path.Combine(environment.Folder, "logs"));
                var diagnostics = new DiagnosticsService(environment.ConfigurationManager);
                diagnostics.Initialize(new EventLog { Source = "enQsig Web Portal" }, "Net at Work Mail Gateway - File Synchronization Service.svclog");
                var trace = new Trace("Brarebex.EvdaDor.Portal.FileSynchronization");
                var quiet = new Trace("Tests.Quiet");
                diagnostics.RegisterTraceCategory("File Synchronization", trace);
                diagnostics.RegisterTraceCategory("Quiet", quiet);

                // The event log is read as a whole and keeps entries from earlier runs, so a fresh
                // id makes each Contains check match only this run's entries.
                string id = Guid.NewGuid().ToString("N");
                trace.Verbose("verbose " + id);
                trace.Warning(7, "warning " + id);
                quiet.Warning(8, "quiet " + id);

                // A built-in Diagnostic service category comes first, followed by the registered
                // categories in registration order. IsEnabled mirrors isDebugLogEnabled of the
                // matching configured category; the built-in one has no configured entry, so it is
                // false.
                Assert.Equal(new[] { "Diagnostic service", "File Synchronization", "Quiet" }, diagnostics.TraceCategories.Select(c => c.Name));
                Assert.Equal(new[] { false, true, false }, diagnostics.TraceCategories.Select(c => c.IsEnabled));
                // LogPath is only the folder part of the resolved logFile.
                Assert.Equal(Path.Combine(environment.Folder, "logs"), diagnostics.LogPath);

                // The debug log takes every level of the enabled category only.
                string debugLog = File.ReadAllText(Path.Combine(environment.Folder, "logs", "FileSync.log"));
                Assert.Contains("verbose " + id, debugLog);
                Assert.Contains("warning " + id, debugLog);
                Assert.DoesNotContain("quiet " + id, debugLog);

                // The event log takes the entries of every category. Its listener is filtered to Information and more
                // severe entries, but Mono's EventLogTraceListener ignores its filter, so verbose entries are written too.
                string eventLog = DiagnosticsTestEnvironment.ReadEventLog();
                Assert.Contains("warning " + id, eventLog);
                Assert.Contains("quiet " + id, eventLog);
            }
        }

        /// <summary>
        /// SetDebugLogPath accepts only an absolute folder that already exists and keeps the
        /// configured file name. It records the second argument as AutoDisableTime, and null
        /// restores the default location.
        /// </summary>
        [Fact]
        public void SetDebugLogPathMovesTheLogIntoAnExistingAbsoluteFolder()
        {
            using (var environment = new DiagnosticsTestEnvironment(Sections))
            {
                var diagnostics = new DiagnosticsService(environment.ConfigurationManager);
                diagnostics.Initialize(new EventLog { Source = "enQsig Web Portal" }, "Default.svclog");
                var trace = new Trace("Brarebex.EvdaDor.Portal.FileSynchronization");
                diagnostics.RegisterTraceCategory("File Synchronization", trace);

                // A relative folder is refused with InvalidOperationException, and a missing
                // absolute folder with DirectoryNotFoundException.
                Assert.Throws<InvalidOperationException>(() => diagnostics.SetDebugLogPath("logs", null));
                Assert.Throws<DirectoryNotFoundException>(() => diagnostics.SetDebugLogPath(Path.Combine(environment.Folder, "missing"), null));

                string moved = Path.Combine(environment.Folder, "moved");
                Directory.CreateDirectory(moved);
                var disableAt = new DateTime(2030, 1, 1, 12, 0, 0);
                diagnostics.SetDebugLogPath(moved, disableAt);
                trace.Verbose("after the move");

                // Only the folder changes; the name FileSync.log still comes from the configured
                // logFile.
                Assert.Equal(Path.Combine(moved, "FileSync.log"), diagnostics.Configuration.LogFile);
                Assert.Equal(disableAt, diagnostics.AutoDisableTime);
                // The registered category follows the move, so its next entry lands in the new
                // file.
                Assert.Contains("after the move", File.ReadAllText(Path.Combine(moved, "FileSync.log")));

                // Clearing the path falls back to the default name in the temp folder.
                diagnostics.SetDebugLogPath(null, null);
                // The temp path may end with a separator, so both sides are trimmed before they
                // are compared.
                Assert.Equal(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar), diagnostics.LogPath.TrimEnd(Path.DirectorySeparatorChar));
                // The file name then reverts to the one given to Initialize.
                Assert.Equal("Default.svclog", diagnostics.LogFileName);
            }
        }
    }
}
