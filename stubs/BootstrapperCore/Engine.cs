// Stand-in for the WiX Burn engine (BootstrapperCore's Engine). It reads a bundle description (an XML file with
// <RelatedBundle Operation="..."/> and <Package Id="..." State="Absent|Present" Source="..." DownloadUrl="..."/>),
// raises the detect, plan and apply events in Burn's order on an engine thread, keeps the variables, writes its log
// file and ends with the result Quit is given. Applying caches each package from its source and records the package's
// new state in the bundle description; no Windows Installer package runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	/// <summary>
	/// Unlike Burn's Engine, which the engine process creates and only hands to the application,
	/// this one is built from a bundle file and a log file and drives the run itself through Run,
	/// so detect, plan and apply all happen in this process.
	/// </summary>
	public sealed class Engine
	{
		private const int Cancelled = unchecked((int)0x800704C7);
		private const int FileNotFound = unchecked((int)0x80070002);

		private readonly BlockingCollection<Action> _Queue = new BlockingCollection<Action>();
		private readonly ConcurrentDictionary<string, object> _Variables = new ConcurrentDictionary<string, object>(StringComparer.Ordinal);
		private readonly string _BundleFile;
		private readonly string _LogFile;
		private readonly XDocument _Bundle;
		private BootstrapperApplication _Application;
		private int _ExitCode;

		public Engine(string bundleFile, string logFile)
		{
			_BundleFile = Path.GetFullPath(bundleFile);
			_LogFile = logFile;
			_Bundle = XDocument.Load(_BundleFile);
			File.WriteAllText(logFile, string.Empty);

			StringVariables = new Variables<string>(_Variables, v => Convert.ToString(v));
			NumericVariables = new Variables<long>(_Variables, Convert.ToInt64);
			VersionVariables = new Variables<Version>(_Variables, v => v as Version ?? new Version((string)v));
			StringVariables["WixBundleLog"] = Path.GetFullPath(logFile);
			// Burn sets RebootPending from the machine's pending-restart state; this stub fixes it
			// at 0.
			NumericVariables["RebootPending"] = 0;
		}

		public Variables<string> StringVariables { get; }

		public Variables<long> NumericVariables { get; }

		public Variables<Version> VersionVariables { get; }

		public void Log(LogLevel level, string message)
		{
			lock (_LogFile)
			{
				File.AppendAllText(_LogFile, $"[{DateTime.Now:HH:mm:ss.fff}] {level}: {message}{Environment.NewLine}");
			}
		}

		public void Detect() => Post(DoDetect);

		public void Plan(LaunchAction action) => Post(() => DoPlan(action));

		/// <summary>
		/// hwndParent is ignored here; Burn uses it as the parent window for the user interface it
		/// shows while applying.
		/// </summary>
		public void Apply(IntPtr hwndParent) => Post(DoApply);

		/// <summary>Ends the engine with the given exit code once the running step is done; a later Quit is ignored.</summary>
		public void Quit(int exitCode)
		{
			lock (_Queue)
			{
				if (!_Queue.IsAddingCompleted)
				{
					_ExitCode = exitCode;
					_Queue.CompleteAdding();
				}
			}
		}

		/// <summary>This engine has no parent bundle to send progress to: it only logs it.</summary>
		public int SendEmbeddedProgress(int progressPercentage, int overallPercentage)
		{
			Log(LogLevel.Verbose, $"Embedded progress: {progressPercentage}%, overall {overallPercentage}%");
			return 0;
		}

		/// <summary>Runs the bootstrapper application on a thread of its own and the engine on this one, until Quit.</summary>
		/// <returns>The exit code given to Quit.</returns>
		public int Run(BootstrapperApplication application, Command command)
		{
			_Application = application;
			application.Engine = this;
			application.Command = command;
			var thread = new Thread(() =>
			{
				try
				{
					_Application.RunApplication();
				}
				catch (Exception e)
				{
					Log(LogLevel.Error, "The bootstrapper application failed: " + e);
					Quit(e.HResult);
				}
			}) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			foreach (var step in _Queue.GetConsumingEnumerable())
			{
				try
				{
					step();
				}
				catch (Exception e)
				{
					Log(LogLevel.Error, "A handler of the bootstrapper application failed: " + e);
				}
			}

			var shutdown = _Application.Raise(new ShutdownEventArgs());
			Log(LogLevel.Standard, $"Shutting down, exit code: 0x{_ExitCode:x}, restart: {shutdown.Result == Result.Restart}");
			return _ExitCode;
		}

		private void Post(Action step)
		{
			lock (_Queue)
			{
				if (!_Queue.IsAddingCompleted)
				{
					_Queue.Add(step);
				}
			}
		}

		private XElement[] Packages => _Bundle.Root.Elements("Package").ToArray();

		private static PackageState StateOf(XElement package) => (PackageState)Enum.Parse(typeof(PackageState), (string)package.Attribute("State") ?? "Absent");

		private void DoDetect()
		{
			Log(LogLevel.Standard, $"Detect begin, {Packages.Length} packages");
			_Application.Raise(new DetectBeginEventArgs());
			foreach (var related in _Bundle.Root.Elements("RelatedBundle"))
			{
				var operation = (RelatedOperation)Enum.Parse(typeof(RelatedOperation), (string)related.Attribute("Operation"));
				Log(LogLevel.Standard, $"Detected related bundle: {(string)related.Attribute("Id")}, operation: {operation}");
				_Application.Raise(new DetectRelatedBundleEventArgs { Operation = operation });
			}
			foreach (var package in Packages)
			{
				Log(LogLevel.Standard, $"Detected package: {(string)package.Attribute("Id")}, state: {StateOf(package)}");
				_Application.Raise(new DetectPackageCompleteEventArgs { PackageId = (string)package.Attribute("Id"), State = StateOf(package) });
			}
			Log(LogLevel.Standard, "Detect complete, result: 0x0");
			_Application.Raise(new DetectCompleteEventArgs { Status = 0 });
		}

		private void DoPlan(LaunchAction action)
		{
			Log(LogLevel.Standard, $"Plan begin, {Packages.Length} packages, action: {action}");
			_Application.Raise(new PlanBeginEventArgs());
			foreach (var package in Packages)
			{
				string id = (string)package.Attribute("Id");
				// Repair, Modify and the other launch actions request None here, so only Install
				// and Uninstall change anything; Burn plans a repair for Repair.
				var requested = action == LaunchAction.Install ? RequestState.Present : action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.None;
				requested = _Application.Raise(new PlanPackageBeginEventArgs { PackageId = id, State = requested }).State;
				var state = StateOf(package);
				var execute = requested == RequestState.Present && state == PackageState.Absent ? ActionState.Install
					: requested == RequestState.Absent && state == PackageState.Present ? ActionState.Uninstall : ActionState.None;
				package.SetAttributeValue("Execute", execute);
				Log(LogLevel.Standard, $"Planned package: {id}, state: {state}, requested: {requested}, execute: {execute}");
				_Application.Raise(new PlanPackageCompleteEventArgs { PackageId = id, Execute = execute });
			}
			Log(LogLevel.Standard, "Plan complete, result: 0x0");
			_Application.Raise(new PlanCompleteEventArgs { Status = 0 });
		}

		private void DoApply()
		{
			Log(LogLevel.Standard, "Apply begin");
			_Application.Raise(new ApplyBeginEventArgs());
			var planned = Packages.Where(p => (string)p.Attribute("Execute") != nameof(ActionState.None)).ToArray();
			int status = Cache(planned);
			for (int i = 0; status == 0 && i < planned.Length; i++)
			{
				status = Execute(planned[i], (i + 1) * 100 / planned.Length);
			}
			_Bundle.Root.Elements("Package").Attributes("Execute").Remove();
			_Bundle.Save(_BundleFile);
			Log(LogLevel.Standard, $"Apply complete, result: 0x{status:x}, restart: None");
			// Restart is always None in this stub, whereas Burn reports a required or initiated
			// restart when a package asks for one.
			_Application.Raise(new ApplyCompleteEventArgs { Status = status, Restart = ApplyRestart.None });
		}

		/// <summary>Finds each package's source; a missing one is resolved through ResolveSource and downloaded when asked.</summary>
		private int Cache(XElement[] packages)
		{
			for (int i = 0; i < packages.Length; i++)
			{
				string id = (string)packages[i].Attribute("Id");
				_Application.Raise(new CachePackageBeginEventArgs { PackageId = id });
				string source = (string)packages[i].Attribute("Source");
				if (source != null && (string)packages[i].Attribute("Execute") == nameof(ActionState.Install))
				{
					string local = Path.Combine(Path.GetDirectoryName(_BundleFile), source);
					while (!File.Exists(local))
					{
						var resolve = _Application.Raise(new ResolveSourceEventArgs { PackageOrContainerId = id, PayloadId = id, LocalSource = local, DownloadSource = (string)packages[i].Attribute("DownloadUrl") });
						if (resolve.Result != Result.Download)
						{
							string message = $"Failed to resolve source for package: {id}, path: {local}";
							Log(LogLevel.Error, message);
							var error = _Application.Raise(new ErrorEventArgs { ErrorType = ErrorType.Windows, ErrorCode = 2, ErrorMessage = message });
							if (error.Result != Result.TryAgain)
							{
								return resolve.Result == Result.Cancel || error.Result == Result.Cancel ? Cancelled : FileNotFound;
							}
							continue;
						}
						Log(LogLevel.Standard, $"Downloading package: {id} from {resolve.DownloadSource}");
						try
						{
							using (var client = new WebClient())
							{
								client.DownloadFile(resolve.DownloadSource, local);
							}
						}
						catch (WebException e)
						{
							Log(LogLevel.Error, $"Failed to download {resolve.DownloadSource}: {e.Message}");
						}
					}
				}
				if (_Application.Raise(new CacheAcquireProgressEventArgs { OverallPercentage = (i + 1) * 100 / packages.Length }).Result == Result.Cancel)
				{
					return Cancelled;
				}
			}
			_Application.Raise(new CacheCompleteEventArgs());
			return 0;
		}

		/// <summary>Installs or removes one package: its new state is recorded in the bundle description.</summary>
		private int Execute(XElement package, int overallPercentage)
		{
			string id = (string)package.Attribute("Id");
			var action = (ActionState)Enum.Parse(typeof(ActionState), (string)package.Attribute("Execute"));
			Log(LogLevel.Standard, $"Applying execute package: {id}, action: {action}");
			_Application.Raise(new ExecutePackageBeginEventArgs { PackageId = id });
			var message = _Application.Raise(new ExecuteMsiMessageEventArgs { MessageType = InstallMessage.ActionData, Message = $"{DateTime.Now:HH:mm:ss}: {action}. {action} of package {id}" });
			var progress = _Application.Raise(new ExecuteProgressEventArgs { PackageId = id, ProgressPercentage = 100, OverallPercentage = overallPercentage });
			if (message.Result == Result.Cancel || progress.Result == Result.Cancel || _Application.Raise(new ProgressEventArgs()).Result == Result.Cancel)
			{
				return Cancelled;
			}
			package.SetAttributeValue("State", action == ActionState.Install ? PackageState.Present : PackageState.Absent);
			return 0;
		}
	}
}
