namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Input;

    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Microsoft.Win32;

    using Brarebex.EvdaDor.Setup.Portal.Properties;
    using Brarebex.EvdaDor.Setup.Portal.Views;
    using Brarebex.EvdaDor.UI.Commands;
    using Brarebex.EvdaDor.UI.ViewModels;

    using Application = System.Windows.Application;
    using MessageBox = System.Windows.MessageBox;

    /// <summary>
    /// Handles the installation path step of the installation.
    /// </summary>
    public sealed class InstallationPathViewModel : BundleViewModel
    {
        /// <summary>
        /// Contains the path where the enQsig Webportal will be installed to.
        /// </summary>
        private string _Path;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationPathViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public InstallationPathViewModel(InstallationModel model)
            : base(model)
        {
            BrowseForFolderCommand = new DelegateCommand(BrowseForFolder);
        }

        /// <summary>
        /// Used to browse for the installation folder.
        /// </summary>
        private void BrowseForFolder()
        {
            // The dialog runs with WOW64 redirection off so a 32-bit process shows the real 64-bit
            // folders; the scope is disposed on this same thread after the dialog closes.
            using (new DisableFolderRedirectionScope())
            {
                var folderBrowserDialog = new FolderBrowserDialog
                                              {
                                                  Description = "Select the path for the installation.", 
                                                  RootFolder = Environment.SpecialFolder.MyComputer, 
                                                  SelectedPath = Path, 
                                                  ShowNewFolderButton = true
                                              };

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    Path = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Gets or sets the path where the enQsig Webportal is installed at.
        /// </summary>
        public string Path
        {
            get
            {
                return _Path;
            }

            set
            {
                SetPropertyValue(() => Path, value, ref _Path);
            }
        }

        /// <summary>
        /// Gets the command to browse for the installation folder.
        /// </summary>
        public ICommand BrowseForFolderCommand { get; private set; }

        /// <summary>
        /// Modifies this instance and shows the installation path part.
        /// </summary>
        protected override void Modify()
        {
            Modify(() => new InstallationPathViewModel(Model), v => new SelectInstallPathView(v));
        }

        /// <summary>
        /// Loads the state from the model.
        /// </summary>
        public override void LoadFromModel()
        {
            base.LoadFromModel();

            string path = GetStringValue("InstallationPath");

            // Any saved value, even whitespace-only, is kept as is; only null or empty triggers
            // the lookup, and Validate catches whitespace.
            if (!path.IsNotNullOrEmpty())
            {
                Log("Trying to figure out the installation path.", LogLevel.Verbose);

                ProductInstallation product = Model.WebPortalInstallation;

                // An existing install's component location takes priority so an upgrade reuses the
                // folder it is already in.
                if (product != null && product.IsInstalled && product.TryGetComponentPath(new Guid("A0987114-2642-4848-84BE-3F58A17C4702"), out path))
                {
                    Log($@"Found existing path at {path}.", LogLevel.Verbose);
                }
                else
                {
                    Log(@"Existing path not found. Constructing default path from Registry.", LogLevel.Verbose);

                    // The 64-bit registry view is read explicitly so a 32-bit process gets the
                    // native Program Files rather than Program Files (x86).
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var currentVersionKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion", false))
                    {
                        path = (string)currentVersionKey.GetValue(@"ProgramFilesDir", null);
                    }

                    // Path.Combine throws if ProgramFilesDir was missing and path is null.
                    path = System.IO.Path.Combine(path, @"Net at Work Mail Gateway", @"enQsig Webportal");
                    Log($@"Existing installation location not found. Determined default path at {path}.", LogLevel.Verbose);
                }

                Log($@"Final path is {path}.", LogLevel.Verbose);
            }

            Path = path;
        }

        /// <summary>
        /// Saves the state to the model.
        /// </summary>
        public override void SaveToModel()
        {
            SetStringValue("InstallationPath", Path);
        }

        /// <summary>
        /// Validates the this instance. If the validation fails detailed information is shown to the user.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the validation succeeds; <c>false</c> otherwise.
        /// </returns>
        protected override bool Validate()
        {
            if (Path.IsNullOrWhiteSpace())
            {
                MailGatewayViewModelBase.ShowErrorWindow(
                    Resources.InstallationPathViewModel_ValidationError_Header, 
                    Resources.InstallationPathViewModel_ValidationError_NoPath, 
                    true);

                return false;
            }

            return true;
        }
    }
}
