/*
 * Acts as the top-level setup view model: it creates and registers the installation and progress
 * sub-view models, holds the shared state and cancel flag, and exposes commands for support and
 * the log folder. Cancel shuts down at once unless an apply is running. During an apply it only
 * asks the user and sets IsCanceled, which ProgressViewModel's handlers turn into Cancel answers
 * to the engine. Planning and asynchronous validation are forwarded to the installation view
 * model.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Setup.Portal.Properties;
using Brarebex.EvdaDor.UI.Commands;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    public class RootViewModel : BundleViewModel
    {
        private bool _IsCanceled;
        private InstallationState _State;
        public RootViewModel([NotNull] InstallationModel model)
            : base(model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Both sub-view models receive this instance and the same model, and the progress one
            // reads IsCanceled from it.
            InstallationViewModel = RegisterSubViewModel(new InstallationViewModel(this, model));
            ProgressViewModel = RegisterSubViewModel(new ProgressViewModel(this, model));

            ContactSupportCommand = new DelegateCommand(() => { Process.Start(Resources.RootViewModel_SupportContactUrl); });
            // Opens the folder that holds the bundle log, whose path comes from the WixBundleLog
            // variable.
            OpenLogCommand = new DelegateCommand(() => { Process.Start(Path.GetDirectoryName(GetStringValue("WixBundleLog"))); });
        }
        public ICommand OpenLogCommand { get; set; }

        public InstallationViewModel InstallationViewModel { get; }
        public ProgressViewModel ProgressViewModel { get; private set; }

        public bool IsCanceled
        {
            get => _IsCanceled;
            set => SetPropertyValue(() => IsCanceled, value, ref _IsCanceled);
        }

        public InstallationState State
        {
            get => _State;
            set => SetPropertyValue(() => State, value, ref _State);
        }

        public InstallationState PreApplyState { get; set; }

        public ICommand ContactSupportCommand { get; private set; }

        public void Plan()
        {
            InstallationViewModel.Plan();
        }

        /// <summary>
        /// Returns true when shutdown was requested immediately, and false while applying, where
        /// the engine stops only at its next callback.
        /// </summary>
        public bool Cancel()
        {
            // Outside Applying there is no running apply to interrupt, so shutdown starts
            // directly.
            if (State != InstallationState.Applying)
            {
                Model.InvokeShutdown();
                return true;
            }

            lock (this)
            {
                // Answering No sets IsCanceled back to false, which undoes an earlier
                // confirmation.
                IsCanceled = MessageBoxResult.Yes == MessageBox.Show(Bootstrapper.View, "Are you sure you want to cancel?", "EvdaDor", MessageBoxButton.YesNo, MessageBoxImage.Hand);
            }

            return false;
        }

        protected override void Modify()
        {
        }

        public override void SaveToModel()
        {
        }

        /// <summary>
        /// Synchronous validation always passes; the real checks go through ValidateAsync.
        /// </summary>
        protected override bool Validate()
        {
            return true;
        }

        public Task<bool> ValidateAsync()
        {
            return InstallationViewModel.ValidateAsync();
        }
    }
}
