/*
 * Tests the custom actions that run the installers of a managed assembly from a Windows Installer
 * session. RecordingInstaller and its child append to one shared Calls list. This lets the test
 * check which installers ran, in which order, and with which parameters and saved state across the
 * separate Install, Commit and Uninstall calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using SolbeNex.Configuration.Install;
using Xunit;

namespace Security.Tests.ConfigurationInstall
{
    /// <summary>A child installer, run by its parent with the parent's context and a saved state of its own.</summary>
    public class ChildRecordingInstaller : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            // Reads Target from the context it shares with its parent and keeps its own copy in
            // its saved state, which Commit and Uninstall read back.
            stateSaver["Child"] = "child of " + Context.Parameters["Target"];
            RecordingInstaller.Calls.Add("Install " + stateSaver["Child"]);
        }

        public override void Commit(IDictionary savedState) => RecordingInstaller.Calls.Add("Commit " + savedState["Child"]);

        public override void Uninstall(IDictionary savedState) => RecordingInstaller.Calls.Add("Uninstall " + savedState["Child"]);
    }

    [RunInstaller(true)]
    public class RecordingInstaller : ManagedInstaller
    {
        public static readonly List<string> Calls = new List<string>();

        public RecordingInstaller()
        {
            Installers.Add(new ChildRecordingInstaller());
        }

        public override void Install(IDictionary stateSaver)
        {
            // base.Install runs the child installer first, which is why the expected list has the
            // child's entry before the parent's in each phase.
            base.Install(stateSaver);
            // Commit and Uninstall read Target from the saved state rather than the context, so
            // their expected entries show the state carried over from Install.
            stateSaver["Target"] = Context.Parameters["Target"];
            Calls.Add("Install " + Context.Parameters["Target"]);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            Calls.Add("Commit " + savedState["Target"]);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Calls.Add("Uninstall " + savedState["Target"]);
        }
    }

    /// <summary>
    /// The expected list has no "Disabled" entry, so the actions must skip installers marked
    /// RunInstaller(false).
    /// </summary>
    [RunInstaller(false)]
    public class DisabledInstaller : Installer
    {
        public override void Install(IDictionary stateSaver) => RecordingInstaller.Calls.Add("Disabled");
    }

    public class ManagedInstallerCustomActionsTests
    {
        [Fact]
        public void EachPhaseRunsTheEnabledInstallersWithTheStateOfTheInstall()
        {
            var assembly = typeof(RecordingInstaller).Assembly.Location;
            // _Assembly names the assembly whose installers run. The other pair, Target, is
            // expected to reach the installers as Context.Parameters["Target"].
            var session = new Session { ["CustomActionData"] = "_Assembly=" + assembly + ";Target=C:\\Portal" };

            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Install(session));
            Assert.True(File.Exists(assembly + ".installstate"));
            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Commit(session));
            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Uninstall(session));

            Assert.Equal(new[]
                         {
                             "Install child of C:\\Portal", "Install C:\\Portal", "Commit child of C:\\Portal", "Commit C:\\Portal",
                             "Uninstall child of C:\\Portal", "Uninstall C:\\Portal"
                         }, RecordingInstaller.Calls);
            // After Uninstall, the state file written by Install is expected to be gone.
            Assert.False(File.Exists(assembly + ".installstate"));
        }

        [Fact]
        public void AMissingAssemblyFailsTheAction()
        {
            var session = new Session { ["CustomActionData"] = "_Assembly=" + Path.Combine(Path.GetTempPath(), "missing.dll") };

            // A missing assembly is reported as ActionResult.Failure rather than as an exception
            // escaping the action.
            Assert.Equal(ActionResult.Failure, ManagedInstallerCustomActions.Install(session));
        }
    }
}
