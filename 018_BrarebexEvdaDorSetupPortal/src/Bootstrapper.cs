using JetBrains.Annotations;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Brarebex.EvdaDor.Setup.Portal.ViewModels;
using Brarebex.EvdaDor.Setup.Portal.Views;
using System;
using System.Linq;
using System.Windows.Threading;

namespace Brarebex.EvdaDor.Setup.Portal
{
	/// <summary>
	/// Portal Bootstrapper Application logic.
	/// </summary>
	[UsedImplicitly]
	public sealed class Bootstrapper : BootstrapperApplication
	{
		/// <summary>
		/// Executes the logic of the Bootstrapper Application.
		/// The design goal is to decouple the user interface from the actual logic in a manner like the Model-View-ViewModel pattern.
		/// This method creates the model and the view model then passes the model to the view model. Then the UI is instantiated. The
		/// user interface can return a result which gets passed to the model's result. Afterwards the model has the opportunity to shutdown
		/// itself and to dispose of acquired resources. Finally the application shuts down by calling this.Engine.Quit.
		/// </summary>
		protected override void Run()
		{
			// Runs before anything else so that name=value arguments are already in the engine
			// variables when detection and the view models read them.
			PopulateVariablesFromArguments();

			Engine.Log(LogLevel.Verbose, "Running the Portal Bootstrapper application.");

			InstallationModel model = new InstallationModel(this, Dispatcher.CurrentDispatcher);
			RootViewModel rootViewModel = new RootViewModel(model);

			// Detection is requested before the window exists; the engine reports the results back
			// through its events.
			Engine.Detect();

			// In quiet or silent modes no window is created, so the dispatcher loop below runs
			// with no UI until something calls InvokeShutdown.
			if (Command.Display == Display.Passive || Command.Display == Display.Full)
			{
				Engine.Log(LogLevel.Verbose, "Creating the user interface");

				// Creates an instance of the wizard interface.
				View = new RootView(rootViewModel);
				View.Show();
			}

			// Start the dispatcher
			// This is needed for any window logic and data binding to work properly.
			Dispatcher.Run();

            // The dispatcher has stopped now.
            Engine.Quit(model.Result);
		}

		private void PopulateVariablesFromArguments()
		{
			foreach (var argument in Command.GetCommandLineArgs())
			{
				// Splits only at the first '=', so "Path=a=b" gives the name "Path" and the value
				// "a=b". Arguments with no '=' or an empty side are skipped.
				var nameAndValue = argument?.Split(new [] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (nameAndValue?.Length == 2)
				{
					// The parse order matters: "5" becomes numeric, "1.2.3" becomes a version and
					// anything else becomes a string. Moving the version test first would send "5"
					// to the strings, since Version.TryParse needs at least two parts.
					if (long.TryParse(nameAndValue[1], out long numericValue))
					{
						Engine.NumericVariables[nameAndValue[0]] = numericValue;
					}
					else if (Version.TryParse(nameAndValue[1], out Version versionValue))
					{
						Engine.VersionVariables[nameAndValue[0]] = versionValue;
					}
					else
					{
						Engine.StringVariables[nameAndValue[0]] = nameAndValue[1];
					}
				}
			}
		}
        /// <summary>
        /// Static so that other code can reach the wizard window. It stays null when no UI is
        /// shown.
        /// </summary>
        public static System.Windows.Window View { get; private set; }
    }
}
