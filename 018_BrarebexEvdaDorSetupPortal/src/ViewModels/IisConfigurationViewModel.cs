namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using InfiniTec.Collection.Generic;

    using Brarebex.EvdaDor.Setup.Portal.Views;
    using Brarebex.EvdaDor.UI.Commands;
    using Brarebex.EvdaDor.UI.ViewModels;

    /// <summary>
    /// Handles the IIS configuration.
    /// </summary>
    public class IisConfigurationViewModel : BundleViewModel
    {
        /// <summary>
        /// Contains the command to start the IIS Manager.
        /// </summary>
        private const string IisManagerCommand = @"%windir%\sysnative\inetsrv\InetMgr.exe";

        /// <summary>
        /// Contains the websites that are available.
        /// </summary>
        private IEnumerable<IisWebSiteViewModel> _AvailableWebSites;

        /// <summary>
        /// Contains the currently selected website.
        /// </summary>
        private IisWebSiteViewModel _SelectedIisWebSite;

        /// <summary>
        /// Contains the virtual directory used for the installation.
        /// </summary>
        private string _VirtualDirectory;

        /// <summary>
        /// Contains a value indicating whether IIS is installed.
        /// </summary>
        private bool _IsIisInstalled;

        /// <summary>
        /// Initializes a new instance of the <see cref="IisConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public IisConfigurationViewModel(InstallationModel model)
            : base(model)
        {
            // The sysnative alias lets a 32-bit process reach the 64-bit System32, so the path is
            // expanded here and checked on disk rather than trusted.
            string path = Environment.ExpandEnvironmentVariables(IisManagerCommand);

            StartIisManagerCommand = new DelegateCommand(StartIisManager);
            // Evaluated once at construction; installing IIS Manager later does not change this
            // until a new instance is built.
            CanStartIisManager = File.Exists(path);

            System.Diagnostics.Trace.WriteLine("IIS Manager file is: " + path);
            System.Diagnostics.Trace.WriteLine("Can start IIS Manager: " + CanStartIisManager);
            System.Diagnostics.Trace.WriteLine("Is 64bit: " + Environment.Is64BitProcess);
        }

        /// <summary>
        /// Used to start the IIS Manager.
        /// </summary>
        private static void StartIisManager()
        {
            // Goes through a helper process rather than starting the expanded path directly, so
            // the file check above only drives the UI flag.
            Win64ProxyProcess.StartServerManager();
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is able to start the IIS Manager.
        /// </summary>
        public bool CanStartIisManager { get; set; }

        /// <summary>
        /// Gets the start IIS Manager command.
        /// </summary>
        public DelegateCommand StartIisManagerCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether IIS is installed.
        /// </summary>
        public bool IsIisInstalled
        {
            get
            {
                return _IsIisInstalled;
            }

            set
            {
                SetPropertyValue(() => IsIisInstalled, value, ref _IsIisInstalled);
            }
        }

        /// <summary>
        /// Gets or sets the virtual directory.
        /// </summary>
        public string VirtualDirectory
        {
            get
            {
                return _VirtualDirectory;
            }

            set
            {
                SetPropertyValue(() => VirtualDirectory, value, ref _VirtualDirectory);
            }
        }

        /// <summary>
        /// Gets or sets the selected IIS web site.
        /// </summary>
        public IisWebSiteViewModel SelectedIisWebSite
        {
            get
            {
                return _SelectedIisWebSite;
            }

            set
            {
                SetPropertyValue(() => SelectedIisWebSite, value, ref _SelectedIisWebSite);
            }
        }

        /// <summary>
        /// Gets or sets the available web sites.
        /// </summary>
        public IEnumerable<IisWebSiteViewModel> AvailableWebSites
        {
            get
            {
                return _AvailableWebSites;
            }

            set
            {
                SetPropertyValue(() => AvailableWebSites, value, ref _AvailableWebSites);
            }
        }

        /// <summary>
        /// Modifies this instance and shows the IIS configuration.
        /// </summary>
        protected override void Modify()
        {
            Modify(() => new IisConfigurationViewModel(Model), v => new IisConfigurationView(v));
        }

        /// <summary>
        /// Loads the state from the model.
        /// </summary>
        public override void LoadFromModel()
        {
            base.LoadFromModel();

            // Select is deferred, so every enumeration creates fresh IisWebSiteViewModel objects;
            // the selection below is not reference-equal to any item in this list.
            AvailableWebSites = Model.AvailableWebSites.Select(s => new IisWebSiteViewModel(s));
            IsIisInstalled = Model.IsIisManagementInstalled;

            string selectedIisWebSiteName = GetStringValue("IisWebSiteName");
            long? selectedIisWebSiteId = GetNumericValue("IisWebSiteId");
            // A saved site is matched by id first and, only if no id matches, by case-insensitive
            // name; this keeps the choice when a site was renamed or its id changed.
            if (selectedIisWebSiteName.IsNotNullOrWhiteSpace())
            {
                // If neither id nor name matches, the selection stays null and the fallback
                // below applies.
                SelectedIisWebSite =
                        Model.AvailableWebSites.Where(
                            w =>
                                selectedIisWebSiteId.HasValue && w.Id == selectedIisWebSiteId.GetValueOrDefault())
                            .DefaultIfEmpty(
                                Model.AvailableWebSites.FirstOrDefault(
                                    w =>
                                        w.Name.Equals(
                                            selectedIisWebSiteName,
                                            StringComparison.OrdinalIgnoreCase)))
                            .NotNull()
                            .Select(s => new IisWebSiteViewModel(s))
                            .FirstOrDefault();
            }

            if (SelectedIisWebSite == null)
            {
                // Without a saved choice, site id 1 is preferred, else the first site; with no
                // sites at all NotNull drops the null and the selection stays null.
                SelectedIisWebSite =
                    Model.AvailableWebSites.Where(s => s.Id == 1)
                        .DefaultIfEmpty(Model.AvailableWebSites.FirstOrDefault())
                        .NotNull()
                        .Select(s => new IisWebSiteViewModel(s))
                        .FirstOrDefault();
            }

            var virtualDir = GetStringValue(@"IisVirtualDirectory");
            // An empty or whitespace-only saved value falls back to the default directory name.
            if (virtualDir.IsNullOrWhiteSpace())
            {
                virtualDir = "enQsig";
            }

            VirtualDirectory = virtualDir;
        }

        /// <summary>
        /// Saves the state to the model.
        /// </summary>
        public override void SaveToModel()
        {
            // Name and id are stored together so LoadFromModel can match by either; with no
            // selection the previous values are left as they were.
            if (SelectedIisWebSite != null)
            {
                SetStringValue("IisWebSiteName", SelectedIisWebSite.Name);
                SetNumericValue("IisWebSiteId", SelectedIisWebSite.Id);
            }

            // Written even when empty; Validate is what rejects a blank virtual directory.
            SetStringValue("IisVirtualDirectory", VirtualDirectory);
        }

        /// <summary>
        /// Validates the this instance. If the validation fails detailed information is shown to the user.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the validation succeeds; <c>false</c> otherwise.
        /// </returns>
        protected override bool Validate()
        {
            // Only emptiness is checked; the name's characters and whether it already exists are
            // not validated here.
            if (VirtualDirectory.IsNullOrWhiteSpace())
            {
                MailGatewayViewModelBase.ShowErrorWindow(
                    @"IIS Configuration",
                    @"Please specify the name for the virtual directory.",
                    true);
                return false;
            }

            return true;
        }
    }
}
