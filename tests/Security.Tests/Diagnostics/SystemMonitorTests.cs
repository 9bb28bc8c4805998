/*
 * Drives a SystemMonitor against a DiagnosticsServiceWithSystemMonitor whose configuration makes
 * every drive critically full. It then checks what follows the first update: the debug log is
 * disabled, an issue is raised and an administrative notification is sent. The service reaches the
 * monitor through a Lazy and the monitor reaches the service through Initialize, so each can call
 * the other. The LogDisabled handler is attached before the service is initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Brarebex.EvdaDor.Diagnostics;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.Diagnostics
{
    public class SystemMonitorTests
    {
        /// <summary>
        /// Captures administrative notifications in a list instead of sending them. The list is
        /// locked on both sides because the update that fills it does not run on the test's thread.
        /// </summary>
        private sealed class Monitor : SystemMonitor
        {
            public readonly List<CpuStressLevelChangedEventArgs> Notifications = new List<CpuStressLevelChangedEventArgs>();

            public Monitor(IIssueService issueService) : base(issueService)
            {
            }

            protected override void SendAdministrativeNotification(CpuStressLevelChangedEventArgs args)
            {
                lock (Notifications)
                {
                    Notifications.Add(args);
                }
            }
        }

        // Every drive is below a critical limit of int.MaxValue MB. The monitor's first update runs 30 s after it was created.
        [Fact]
        public void ACriticalLogDriveRaisesAnIssueAndDisablesTheDebugLog()
        {
            using (var environment = new DiagnosticsTestEnvironment(
                "<brarebex.evdador.diagnostics logFile=\"{folder}/Monitor.log\">" +
                "<logCategories><category name=\"Tests.Monitored\" isDebugLogEnabled=\"true\" /></logCategories>" +
                "<healthMonitoring><hddThresholds criticalFreeSpaceMb=\"2147483647\" /></healthMonitoring>" +
                "</brarebex.evdador.diagnostics>"))
            {
                var issues = new IssueService(environment.ConfigurationManager);
                var monitor = new Monitor(issues);
                var diagnostics = new DiagnosticsServiceWithSystemMonitor(environment.ConfigurationManager, new Lazy<ISystemMonitor>(() => monitor));
                monitor.Initialize(diagnostics);

                LogDisabledEventArgs disabled = null;
                var logDisabled = new ManualResetEventSlim();
                // The handler keeps the event arguments and releases the wait below.
                diagnostics.LogDisabled += (sender, e) =>
                {
                    disabled = e;
                    logDisabled.Set();
                };
                diagnostics.Initialize(new EventLog { Source = "enQsig Web Portal" }, "Monitor.log");
                diagnostics.RegisterTraceCategory("Monitored", new Trace("Tests.Monitored"));
                Assert.True(diagnostics.TraceCategories.Single(c => c.Name == "Monitored").IsEnabled);

                // Sixty seconds leave room for the 30 s delay before the monitor's first update.
                Assert.True(logDisabled.Wait(TimeSpan.FromSeconds(60)));

                // MonitorDrive keeps the path up to the volume separator: "C:" on Windows, "/" here.
                string drive = environment.Folder.Substring(0, environment.Folder.IndexOf(Path.VolumeSeparatorChar) + 1);
                Assert.Equal(DisabledLogTypes.TraceLog, disabled.DisabledLogTypes);
                Assert.Equal(drive, disabled.Drive);
                Assert.Equal(StressLevel.Critical, disabled.StressLevel);
                // Disabling the trace log also turns off the debug log of the registered category.
                Assert.False(diagnostics.TraceCategories.Single(c => c.Name == "Monitored").IsEnabled);

                IssueEntry issue = issues.GetIssues().Single();
                // The issue id is Diagnostics.HardDrive. followed by the drive string, so it is
                // Diagnostics.HardDrive./ when the drive is "/".
                Assert.Equal("Diagnostics.HardDrive." + drive, issue.Issue.Id);
                Assert.Equal(IssueStatus.Pending, issue.Status);
                string text = null;
                // Format writes the text into the captured variable through the callback.
                issue.Issue.Format((format, args) => text = string.Format(format, args));
                Assert.Contains("critically low", text);
                lock (monitor.Notifications)
                {
                    Assert.Equal(StressLevel.Critical, monitor.Notifications.Single().NewStressLevel);
                }

                // The process counter is looked up through Pdh.dll, which Mono lacks: CPU monitoring stays off.
                Assert.Equal(StressLevel.Optimal, diagnostics.CpuUtilization);
            }
        }
    }
}
