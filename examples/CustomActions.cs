// Example of 003: the custom actions of SolbeNex.Configuration.Install as Windows Installer calls
// them (Install, then Commit, then Uninstall), with the Windows Installer stand-in's session. The
// CustomActionData comes as the one argument; the session's messages go to the console.
using System;
using System.Diagnostics;
using Microsoft.Deployment.WindowsInstaller;
using SolbeNex.Configuration.Install;

static class CustomActions
{
	static int Main(string[] args)
	{
		Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
		var session = new Session();
		session["CustomActionData"] = args[0];
		foreach (var action in new Func<Session, ActionResult>[] { ManagedInstallerCustomActions.Install, ManagedInstallerCustomActions.Commit, ManagedInstallerCustomActions.Uninstall })
		{
			var result = action(session);
			Console.WriteLine("== " + action.Method.Name + ": " + result);
			if (result != ActionResult.Success) return 1;
		}
		return 0;
	}
}
