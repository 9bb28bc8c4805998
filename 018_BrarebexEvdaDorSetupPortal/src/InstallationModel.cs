using InfiniTec;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Brarebex.EvdaDor.Setup.Portal
{
	/// <summary>
	/// The data model for the setup.
	/// </summary>
	public class InstallationModel
	{
		private readonly Dispatcher _Dispatcher;
		private bool _WebsitesHaveBeenEnumerated;

		/// <summary>Initializes a new instance of the <see cref="InstallationModel"/> class.</summary>
		/// <param name="bootstrapper">The actual bootstrapper (Application by WiX).</param>
		/// <param name="dispatcher">The main dispatcher a reference to be able exit the application.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="dispatcher"/> is null.</exception>
		public InstallationModel([NotNull] Bootstrapper bootstrapper, [NotNull] Dispatcher dispatcher)
		{
			if (bootstrapper == null)
			{
				throw new ArgumentNullException(nameof(bootstrapper));
			}

			if (dispatcher == null)
			{
				throw new ArgumentNullException(nameof(dispatcher));
			}

			Bootstrapper = bootstrapper;
			_Dispatcher = dispatcher;

			Engine = Bootstrapper.Engine;
			Command = Bootstrapper.Command;

		    // Starts empty instead of null, so bindings work before the enumeration finishes.
		    AvailableDatabaseInstances = Enumerable.Empty<string>();

		    AvailableWebSites = new List<WebSite>();
		}

		private static readonly Guid WebPortalSetupUpgradeCode = new Guid("72c6c4e3-c701-4e7c-b03b-0f2bde0bb0e9");

		/// <summary>Gets the product installation related to the currently installed Web Portal.</summary>
		public ProductInstallation WebPortalInstallation { get; private set; }

		/// <summary>Gets the engine of the Bootstrapper Application.</summary>
		public Engine Engine { get; }

		/// <summary>Gets the base <see cref="Bootstrapper"/> object from which the model has access to the wrapping functions of WiX.</summary>
		public Bootstrapper Bootstrapper { get; }

		/// <summary>Gets or sets the result of the UI, which is returned once the dispatcher is done.</summary>
		public int Result { get; set; }

		/// <summary>Gets the command line arguments passed by the setup chain.</summary>
		public Command Command { get; }

		/// <summary>Gets or sets the local path to the setup.</summary>
		public string LayoutDirectory { get; set; }

		/// <summary>Gets the SQL server instances available on this system.</summary>
		public IEnumerable<string> AvailableDatabaseInstances { get; private set; }

		/// <summary>Indicates whether the installed SQL instances were enumerated.</summary>
		/// <remarks>
		///     While gateway products have no need for a pre-existing sql database, the
		///     portal product needs it and needs the enumeration of it. Until that enumeration
		///     is complete designated views need to be kept locked.
		///     Setting this property to true will update any lock on the user interface accordingly.
		/// </remarks>
		public bool IsDatabaseEnumerationComplete { get; private set; }

		/// <summary>Indicates whether the IIS management features are installed.</summary>
		public bool IsIisManagementInstalled { get; private set; }

		/// <summary>Gets the list of windows features installed on the target system.</summary>
		/// <value>The windows features mapped to their windows feature names.</value>
		public KeyedCollection<string, WindowsFeature> WindowsFeatures { get; private set; }

		/// <summary>
		///     Indicates whether a restart is already pending due to a previous installation step.
		/// </summary>
		public bool IsRebootPending
		{
			get
			{
				//local variable set by the bundle to indicate reboot was requested
				if (Engine.NumericVariables["RebootPending"] != 0)
				{
					return true;
				}

				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ServerManager", false))
				{
					// Server Manager knows when restart is pending
					if ((int?)key?.GetValue("CurrentRebootAttempts", -1) > 0)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>Invokes the specified delegate on the dispatcher.</summary>
		/// <param name="action">The action to invoke in the dispatcher thread.</param>
		public void InvokeOnDispatcher(Action action)
		{
			// Synchronous, so it blocks the caller until the UI thread has run the action. Calling
			// it from a worker while the UI thread waits on that worker would deadlock.
			_Dispatcher.Invoke(action);
		}

		/// <summary>Invokes the specified delegate on the dispatcher.</summary>
		/// <param name="action">The action to invoke in the dispatcher thread.</param>
		/// <typeparam name="T">The return type of the given action.</typeparam>
		public T InvokeOnDispatcher<T>(Func<T> action)
		{
			return _Dispatcher.Invoke(action);
		}

		/// <summary>Requests a shutdown the main user interface thread.</summary>
		public void InvokeShutdown()
		{
			_Dispatcher.InvokeShutdown();
		}

		/// <summary>
		/// Depends on WindowsFeatures, so it must run only after EnumerateWindowsFeaturesAsync has
		/// completed.
		/// </summary>
		private async Task ExamineIisAsync()
		{
			IsIisManagementInstalled = WindowsFeatures.Contains("Web-Mgmt-Tools") && WindowsFeatures["Web-Mgmt-Tools"].IsInstalled;

			if (!IsIisManagementInstalled)
			{
				AvailableWebSites = new List<WebSite>();

				return;
			}

			// The flag keeps the elevated helper from starting again when this method is called a
			// second time.
			if (!_WebsitesHaveBeenEnumerated)
			{
				IEnumerable<WebSite> sites = await Win64ProxyProcess.EnumerateIisWebsitesAsync(Bootstrapper.Engine);
				if (sites == null)
				{
					// A null result means the helper was cancelled or failed, and this ends the
					// whole setup with the user-cancel code.
					Bootstrapper.Engine.Quit(Win64ProxyProcess.UserCanceledError);
					return;
				}

				AvailableWebSites = sites.Execute();
				_WebsitesHaveBeenEnumerated = true;
			}
		}

		/// <summary>Gets the websites available on this IIS instance.</summary>
		public IReadOnlyCollection<WebSite> AvailableWebSites { get; private set; }

		private void EnumerateSqlInstances()
		{
			try
			{
				AvailableDatabaseInstances = SqlEnumerator.EnumerateSqlServers();
			}
			catch
			{
				AvailableDatabaseInstances = Enumerable.Empty<string>();
			}

			// Set this property so that the database configuration
			// can unlock its user interface.
			IsDatabaseEnumerationComplete = true;

			// Raise the event that the enumeration has completed. It will be consumed
			// in the database configuration view.
			SqlDatabaseEnumerationCompleted.Raise(this);
		}

		/// <summary>Raised once the enumeration of database instances was completed.</summary>
		public event EventHandler SqlDatabaseEnumerationCompleted;

		/// <summary>Initializes the data model.</summary>
		public async Task InitializeAsync()
		{
			try
			{
				// Not awaited: SQL enumeration runs alongside the rest and signals its end through
				// SqlDatabaseEnumerationCompleted, not through this task.
				Task.Run(() => EnumerateSqlInstances());

				await EnumerateWindowsFeaturesAsync();

				// The IIS examination and the product detection run in parallel. Both need the
				// feature list loaded above.
				await new[]
				{
					ExamineIisAsync(),
					Task.Run(() => Detect())
				}.WhenAll();
			}
			catch (AggregateException e)
			{
				// Only the first inner exception is shown.
				MessageBox.Show(e.InnerExceptions.First().ToString());
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}
		}

		private async Task EnumerateWindowsFeaturesAsync()
        {
		    WindowsFeatures = await Win64ProxyProcess.EnumerateWindowsFeaturesAsync();
        }

		private void Detect()
		{
			// Takes the first product related to the upgrade code, or null when no earlier portal
			// is installed. The code is passed in braces format, as Windows Installer expects.
			WebPortalInstallation = ProductInstallation.GetRelatedProducts(WebPortalSetupUpgradeCode.ToString("B")).FirstOrDefault();
		}
	}
}
