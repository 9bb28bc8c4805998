using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Brarebex.EvdaDor.Setup.Portal.Properties;
using Brarebex.EvdaDor.UI.ViewModels;
using InfiniTec.Collection.Generic;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
	/// <summary>
	/// View model for the Burn bootstrapper: subscribes to detect, plan and apply events, moves the
	/// root state through its phases and decides retries, error dialogs and restarts.
	/// </summary>
	public class InstallationViewModel : MailGatewayViewModelBase
	{
		private readonly InstallationModel _Model;
		private readonly RootViewModel _RootViewModel;

		private bool _IsDowngrade;

		private bool _IsMajorUpdate;

		private string _Message;
		private LaunchAction _PlannedAction;
		private IntPtr _WindowHandle;
		private bool _IsRebootRequired;
		private bool _RebootComputerOnClose;
		private Task _ModelInitialization;


		public bool RebootComputerOnClose
		{
			get => _RebootComputerOnClose;
			set => SetPropertyValue(() => RebootComputerOnClose, value, ref _RebootComputerOnClose);
		}

		/// <summary>
		/// Download attempts per package or container id; cleared at the start of each apply so
		/// counts never carry over between runs.
		/// </summary>
		private readonly Dictionary<string, int> _DownloadRetries = new Dictionary<string, int>();

		#region Constructor

		/// <summary>
		/// Konstruiert ein InstallationViewModel.
		/// </summary>
		/// <param name="rootViewModel">Eine Referenz auf dem RootViewModel.</param>
		/// <param name="model">Eine Instanz des InstallationsModels.</param>
		public InstallationViewModel(RootViewModel rootViewModel, [NotNull] InstallationModel model)
		{
			_RootViewModel = rootViewModel;
			_Model = model ?? throw new System.ArgumentNullException("model");

			var bootstrapper = _Model.Bootstrapper;

			// Handlers must be attached before the engine starts detection, otherwise the early
			// detect events are missed.
			bootstrapper.DetectBegin += DetectBegin;
			bootstrapper.DetectRelatedBundle += DetectedRelatedBundle;
			bootstrapper.DetectPackageComplete += DetectedPackage;
			bootstrapper.DetectComplete += DetectComplete;
			bootstrapper.PlanPackageBegin += PlanPackageBegin;
			bootstrapper.PlanComplete += PlanComplete;
			bootstrapper.ApplyBegin += ApplyBegin;
			bootstrapper.Error += ExecuteError;
			bootstrapper.ResolveSource += ResolveSource;
			bootstrapper.ApplyComplete += ApplyComplete;
			bootstrapper.RestartRequired += BootstrapperOnRestartRequired;
			bootstrapper.Shutdown += BootstrapperOnShutdown;

			DatabaseConfiguration = RegisterSubViewModel(new DatabaseConfigurationViewModel(model, false));
			IisConfiguration = RegisterSubViewModel(new IisConfigurationViewModel(model));
			InstallationPath = RegisterSubViewModel(new InstallationPathViewModel(model));
			MissingOSFeatures = RegisterSubViewModel(new MissingOSComponentsViewModel(model));
			LicenceAgreement = RegisterSubViewModel(new LicenceAgreementViewModel(model, _RootViewModel));
		}

		/// <summary>
		/// Turns the user's restart choice into the engine's shutdown result; without this flag the
		/// bootstrapper exits without restarting.
		/// </summary>
		private void BootstrapperOnShutdown(object sender, ShutdownEventArgs e)
		{
			if (RebootComputerOnClose)
			{
				e.Result = Result.Restart;
			}
		}

		#endregion


		public LicenceAgreementViewModel LicenceAgreement { get; }

		public LaunchAction PlannedAction
		{
			get => _PlannedAction;
			private set => SetPropertyValue(() => PlannedAction, value, ref _PlannedAction);
		}

		public InstallationPathViewModel InstallationPath { get; }
		public DatabaseConfigurationViewModel DatabaseConfiguration { get; }

		public IisConfigurationViewModel IisConfiguration { get; }
		public MissingOSComponentsViewModel MissingOSFeatures { get; }

		public string Message
		{
			get => _Message;
			set => SetPropertyValue(() => Message, value, ref _Message);
		}

		public bool IsMajorUpdate
		{
			get => _IsMajorUpdate;
			set => SetPropertyValue(() => IsMajorUpdate, value, ref _IsMajorUpdate);
		}

		#region Event handlers

		/// <summary>
		/// Fragt den Benutzer, ob ein Neustart erfolgen soll.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void BootstrapperOnRestartRequired(object sender, RestartRequiredEventArgs e)
		{
			// Runs the dialog on the UI thread and blocks the engine thread until the user
			// answers; only Yes requests a restart.
			e.Restart = _Model.InvokeOnDispatcher(() =>
					MessageBox.Show("The system needs to restart to complete the installation. Do you want to restart now?", "EvdaDor", MessageBoxButton.YesNo) ==
					MessageBoxResult.Yes);
		}

		/// <summary>
		/// Plant die übergebene Aktion.
		/// </summary>
		/// <param name="action">Die zubearbeitende Plan Aktion.</param>
		private void Plan(LaunchAction action)
		{
			PlannedAction = action;
			// The handle is captured here so Apply can later parent its UI to this window; with no
			// view, IntPtr.Zero is passed.
			_WindowHandle = Bootstrapper.View == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(Bootstrapper.View).Handle;
			// Clears a cancel left from an earlier run so that later errors are not reported as
			// canceled.
			_RootViewModel.IsCanceled = false;
			_Model.Engine.Plan(PlannedAction);
		}

		#endregion

		#region Bootstrap handlers

		/// <summary>
		/// Wird zu Beginn der Erkennung aufgerufen und startet die Initialisierung des Modells.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void DetectBegin(object sender, DetectBeginEventArgs e)
		{
			StartAsyncOperation();
			// Initialization runs in parallel with detection; DetectComplete awaits this task
			// before loading the sub view models.
			_ModelInitialization = _Model.InitializeAsync();
			_RootViewModel.State = InstallationState.Initializing;
		}

		/// <summary>
		/// Wird nach dem detektieren der Softwareaktualisierung aufgerufen und schaut ob es sich um eine Downgrade oder Update handelt.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void DetectedRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
		{
			// Only Downgrade and MajorUpgrade are recorded; any other related operation leaves
			// both flags unchanged.
			switch (e.Operation)
			{
				case RelatedOperation.Downgrade:
					_IsDowngrade = true;
					break;
				case RelatedOperation.MajorUpgrade:
					IsMajorUpdate = true;
					break;
			}
		}

		/// <summary>
		/// Wird nach dem detektieren des Packages aufgerufen und schaut ob die Software bzw. SQL Express installiert ist.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void DetectedPackage(object sender, DetectPackageCompleteEventArgs e)
		{
			if (e.PackageId.Equals("PortalSetup", StringComparison.Ordinal))
			{
				_RootViewModel.State = e.State == PackageState.Present ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;
			}

			// Either language variant of SQL Express counts; the flag is only ever set to true,
			// never reset.
			if (e.PackageId.Equals("SQLEXPR_x64_ENU", StringComparison.Ordinal) || e.PackageId.Equals("SQLEXPR_x64_DEU", StringComparison.Ordinal))
			{
				if (e.State == PackageState.Present)
				{
					DatabaseConfiguration.SqlExpressIsInstalled = true;
				}
			}
		}

		/// <summary>
		/// Follows the HRESULT rule: a negative value (severity bit set) is a failure, zero or
		/// positive is success.
		/// </summary>
		private static bool IsHResultSuccess(int hresult)
		{
			return hresult >= 0;
		}

		/// <summary>
		/// Wird aufgerufen zum prüfen, ob der sonstige Prozess erfolgreich war und läd z.B. die detektieten Benutzeraktionen. Danach wird die plan Aktion gestartet.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void DetectComplete(object sender, DetectCompleteEventArgs e)
		{
			_Model.Engine.Log(LogLevel.Standard, "Detect complete handler called.");

			// The async lambda becomes an async void action, so an exception after the await is
			// not returned to the engine.
			_Model.InvokeOnDispatcher((Action)(async () =>
			{
				_RootViewModel.IsCanceled = false;

				if (_Model.IsRebootPending)
				{
					_RootViewModel.State = InstallationState.RebootPending;
				}

				// After ConfigureAwait(false) the rest may run off the UI thread, so the plans
				// below go back through InvokeOnDispatcher.
				await _ModelInitialization.ConfigureAwait(false);

				// Load and then save at once, so the model holds each sub view model's defaults
				// even if the user never opens a page.
				SubViewModels.OfType<BundleViewModel>().Foreach(v => v.LoadFromModel());
                SubViewModels.OfType<BundleViewModel>().Foreach(v => v.SaveToModel());

				// Uninstall is planned automatically whatever the detect status, so a failed
				// detection does not block removal.
				if (_Model.Command.Action == LaunchAction.Uninstall)
				{
					_Model.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
					_Model.InvokeOnDispatcher(() =>
					{
						Plan(LaunchAction.Uninstall);
					});
				}
				else if (IsHResultSuccess(e.Status))
				{
					if (_IsDowngrade)
					{
						_RootViewModel.State = InstallationState.DetectedNewer;
					}

					// Checked after the downgrade check, so when both were detected the state ends
					// as DetectedOlder.
					if (IsMajorUpdate)
					{
						_RootViewModel.State = InstallationState.DetectedOlder;
					}

					if (_Model.Command.Action == LaunchAction.Layout)
					{
						PlanLayout();
					}
					else
					{
						// In full UI mode nothing is planned here; the user starts it through the
						// public Plan().
						if (_Model.Command.Display != Display.Full)
						{
							_Model.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
							_Model.InvokeOnDispatcher(() =>
							{
								Plan(_Model.Command.Action);
							});
						}
					}
				}
				else
				{
					_RootViewModel.State = InstallationState.Failed;
				}

				StopSuccessfulAsyncOperation();

				_Model.Engine.Log(LogLevel.Standard, "Detect complete handler completed.");
			}));
		}

		/// <summary>
		/// Plant ein Layout.
		/// </summary>
		private void PlanLayout()
		{
			// Without a layout directory on the command line the current directory is the default;
			// only full UI lets the user change it.
			if (string.IsNullOrEmpty(_Model.Command.LayoutDirectory))
			{
				_Model.LayoutDirectory = Directory.GetCurrentDirectory();
				if (_Model.Command.Display == Display.Full)
				{
					_Model.InvokeOnDispatcher(() =>
					{
						var browserDialog = new System.Windows.Forms.FolderBrowserDialog
						{
							RootFolder = Environment.SpecialFolder.MyComputer, SelectedPath = _Model.LayoutDirectory
						};
						var result = browserDialog.ShowDialog();
						if (System.Windows.Forms.DialogResult.OK == result)
						{
							_Model.LayoutDirectory = browserDialog.SelectedPath;
							Plan(_Model.Command.Action);
							return;
						}

						// Cancelling the folder dialog closes the window and shuts the
						// bootstrapper down without planning.
						Bootstrapper.View.Close();
						_Model.InvokeShutdown();
					});
				}
				else
				{
					_Model.InvokeOnDispatcher(() =>
					{
						Plan(_Model.Command.Action);
					});
				}
			}
			else
			{
				_Model.LayoutDirectory = _Model.Command.LayoutDirectory;
				_Model.InvokeOnDispatcher(() =>
				{
					Plan(_Model.Command.Action);
				});
			}
		}

		/// <summary>
		/// Wird vor dem Package aufrufen um zu prüfen ob ein bestimmtes Package im Zusammenhang mit anderen Bundle ist.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
		{
			// The package named by MbaNetfxPackageId is never requested, so this setup does not
			// install or remove it.
			if (_Model.Engine.StringVariables.Contains("MbaNetfxPackageId") &&
				e.PackageId.Equals(_Model.Engine.StringVariables["MbaNetfxPackageId"], StringComparison.Ordinal))
			{
				e.State = RequestState.None;
			}
		}

		/// <summary>
		/// Wird nach dem plan aufgerufen um zu prüfen ob alles erfolgreich lief und ruft die Apply Aktion auf.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void PlanComplete(object sender, PlanCompleteEventArgs e)
		{
			if (IsHResultSuccess(e.Status))
			{
				// Saved so a user cancel during apply can put back the state from before apply.
				_RootViewModel.PreApplyState = _RootViewModel.State;
				_RootViewModel.State = InstallationState.Applying;
				_Model.Engine.Apply(_WindowHandle);
			}
			else
			{
				_RootViewModel.State = InstallationState.Failed;
			}
		}

		/// <summary>
		/// Setzt die Zähler der Download-Versuche zurück.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void ApplyBegin(object sender, ApplyBeginEventArgs e)
		{
			_DownloadRetries.Clear();
		}

		/// <summary>
		/// prüft ob es einen Fehler durch user Aktion gegeben hat und ruft das Fehler Meldungsfenster auf.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void ExecuteError(object sender, ErrorEventArgs e)
		{
			// The engine can raise errors from more than one thread; the lock serializes the state
			// changes and dialogs.
			lock (this)
			{
				if (!_RootViewModel.IsCanceled)
				{
					// Error 1223 while applying is treated as a user cancel: the earlier state is
					// restored and no dialog is shown.
					if (InstallationState.Applying == _RootViewModel.State && Win64ProxyProcess.UserCanceledError == e.ErrorCode)
					{
						_RootViewModel.State = _RootViewModel.PreApplyState;
					}
					else
					{
						Message = e.ErrorMessage;
						if (_Model.Command.Display == Display.Full)
						{
							// Authentication errors are answered with TryAgain, so the engine asks
							// for credentials again instead of failing.
							if (e.ErrorType == ErrorType.HttpServerAuthentication ||
								e.ErrorType == ErrorType.HttpProxyAuthentication)
							{
								e.Result = Result.TryAgain;
							}
							else
							{
								var buttons = MessageBoxButton.OK;
								// The low four bits of UIHint select the buttons; other values
								// keep the OK default.
								switch (e.UIHint & 0x0000F)
								{
									case 0:
										buttons = MessageBoxButton.OK;
										break;
									case 0x00001:
										buttons = MessageBoxButton.OKCancel;
										break;
									case 0x00003:
										buttons = MessageBoxButton.YesNoCancel;
										break;
									case 0x00004:
										buttons = MessageBoxButton.YesNo;
										break;
								}

								MessageBoxResult result = MessageBoxResult.None;
								_Model.InvokeOnDispatcher((Func<MessageBoxResult>)(() => result = MessageBox.Show(Bootstrapper.View,
									e.ErrorMessage, "Net at Work Mail Gateway", buttons, MessageBoxImage.Hand)));

								// The user's answer is handed back only when the chosen buttons
								// match the engine's hint; otherwise e.Result stays unchanged.
								if ((e.UIHint & 0x0000F) == (int) buttons)
								{
									// The suggested result matches the result set by the user, so suggest it.
									e.Result = (Result) result;
								}
							}
						}
					}
				}
				else
				{
					e.Result = Result.Cancel;
				}
			}
		}

		/// <summary>
		/// Entscheidet, ob eine fehlende Datei heruntergeladen wird.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void ResolveSource(object sender, ResolveSourceEventArgs e)
		{
			_Model.Engine.Log(LogLevel.Standard, "ResolveSource called for " + e.PackageOrContainerId + " - " + e.PayloadId + ". Download source: " + e.DownloadSource + "; Local source: " + e.LocalSource);

			if (!File.Exists(e.LocalSource))
			{
				_Model.Engine.Log(LogLevel.Standard, "File " + e.LocalSource + " does not exist.");
			}

			int retries;
			// A missing key leaves retries at 0, so the first call for an id downloads.
			_DownloadRetries.TryGetValue(e.PackageOrContainerId, out retries);
			_DownloadRetries[e.PackageOrContainerId] = retries + 1;

			// Maximum 3 retries
			e.Result = retries < 3 && !string.IsNullOrEmpty(e.DownloadSource) ? Result.Download : Result.Ok;
		}

		/// <summary>
		/// Überprüft das ergebnis vom Prozess, setzt den State und mach Bootstrapper runter.
		/// </summary>
		/// <param name="sender">Quelle des Events(Application)</param>
		/// <param name="e">Argumente zum Event</param>
		private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			_Model.Engine.Log(LogLevel.Standard, $"ApplyComplete called. Result: {e.Result}");

			// The raw status is kept on the model before the restart handling.
			_Model.Result = e.Status;

			// Both restart kinds set IsRebootRequired and clear the result, so the restart is left
			// to the restart prompt and shutdown.
			if (e.Restart == ApplyRestart.RestartRequired || e.Restart == ApplyRestart.RestartRequested)
			{
				_Model.Engine.Log(LogLevel.Standard, $"Restart was requested: {e.Restart}");
				IsRebootRequired = true;
				e.Result = Result.None;
			}

			// Only passive mode closes the window; every mode except full shuts down here without
			// waiting for the user.
			if (_Model.Command.Display != Display.Full)
			{
				if (_Model.Command.Display == Display.Passive)
				{
					_Model.Engine.Log(LogLevel.Standard, "Automatically closing the window for non-interactive install");
					_Model.InvokeOnDispatcher(() => { Bootstrapper.View.Close(); });
				}

				_Model.Engine.Log(LogLevel.Standard, "Invoking shutdown of the bootstrapper");
				_Model.InvokeShutdown();
			}

			// Same HRESULT rule as IsHResultSuccess: a negative status means failure.
			_RootViewModel.State = e.Status >= 0 ? InstallationState.Applied : InstallationState.Failed;
			_Model.Engine.Log(LogLevel.Verbose, $"Setting new state: {_RootViewModel.State}");
		}

		public bool IsRebootRequired
		{
			get => _IsRebootRequired;
			set => SetPropertyValue(() => IsRebootRequired, value, ref _IsRebootRequired);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Plant die richtige Aktion für den gegenwärtigen Zustand.
		/// </summary>
		public void Plan()
		{
			// Only absent, older and present states lead to a plan; any other state, including
			// DetectedNewer, does nothing.
			switch (_RootViewModel.State)
			{
				case InstallationState.DetectedAbsent:
				case InstallationState.DetectedOlder:
					Plan(LaunchAction.Install);
					break;
				case InstallationState.DetectedPresent:
					Plan(LaunchAction.Uninstall);
					break;
			}
		}

		public Task<bool> ValidateAsync()
		{
			return DatabaseConfiguration.ValidateAsync(true);
		}

		#endregion
	}
}
