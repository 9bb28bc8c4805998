// Stand-in for the Burn engine's start: loads the bootstrapper application from its assembly, as Burn's managed host
// does, and runs it over the bundle description with Burn's switches:
//   BootstrapperCore.exe <application assembly> <bundle description> [/quiet|/passive] [/uninstall|/layout <folder>] [/log <file>] [name=value ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			var action = LaunchAction.Install;
			var display = Display.Full;
			string layoutDirectory = null;
			string log = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(args[1]) + ".log");
			var rest = new List<string>();
			for (int i = 2; i < args.Length; i++)
			{
				switch (args[i].ToLowerInvariant())
				{
					case "/quiet": display = Display.None; break;
					case "/passive": display = Display.Passive; break;
					case "/uninstall": action = LaunchAction.Uninstall; break;
					case "/layout": action = LaunchAction.Layout; layoutDirectory = args[++i]; break;
					case "/log": log = args[++i]; break;
					default: rest.Add(args[i]); break;
				}
			}

			Type[] types;
			try
			{
				types = Assembly.LoadFrom(args[0]).GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			var engine = new Engine(args[1], log);
			int exitCode;
			try
			{
				var application = (BootstrapperApplication)Activator.CreateInstance(types.Single(t => t != null && t.IsSubclassOf(typeof(BootstrapperApplication))));
				exitCode = engine.Run(application, new Command(action, display, layoutDirectory, rest.ToArray()));
			}
			catch (Exception e)
			{
				engine.Log(LogLevel.Error, $"Failed to create the bootstrapper application: {e.GetType().Name}: {e.Message}");
				exitCode = e.HResult;
			}
			Console.Write(File.ReadAllText(log));
			Console.WriteLine($"Exit code: {exitCode}");
			return exitCode;
		}
	}
}
