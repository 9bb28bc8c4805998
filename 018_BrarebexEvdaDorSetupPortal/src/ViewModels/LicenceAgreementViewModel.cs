/*
 * Tracks whether the licence agreement counts as accepted, deriving it from the root view model's
 * detection state rather than storing it in the model. It is recomputed both when the bootstrapper
 * reports detection complete and when values are loaded from the model, so whichever runs last
 * sets the value.
 */
using JetBrains.Annotations;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Brarebex.EvdaDor.Setup.Portal.Views;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    public sealed class LicenceAgreementViewModel : BundleViewModel
    {
       
        #region Fields

        private readonly RootViewModel _RootViewModel;
        private bool _LicenceAgreementAccepted;
        #endregion

        #region Constructor
        public LicenceAgreementViewModel(InstallationModel model, RootViewModel rootViewModel) : base(model)
        {
            _RootViewModel = rootViewModel;
            model.Bootstrapper.DetectComplete += BootstrapperOnDetectComplete;
        }

        private void BootstrapperOnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Only a product detected as absent starts unaccepted; any other state, such as
            // present, older or newer, starts accepted.
            LicenceAgreementAccepted = _RootViewModel.State != InstallationState.DetectedAbsent;
        }
        #endregion

        public bool LicenceAgreementAccepted
        {
            get => _LicenceAgreementAccepted;
            set => SetPropertyValue(() => LicenceAgreementAccepted, value, ref _LicenceAgreementAccepted);
        }

        public override void LoadFromModel()
        {
            base.LoadFromModel();

            LicenceAgreementAccepted = _RootViewModel.State != InstallationState.DetectedAbsent;
        }

        protected override void Modify()
        {
            // The editing view is bound to this same instance, so changes made there apply
            // directly.
            this.Modify(() => this, v => new LicenceAgreementView(v));
        }

        public override void SaveToModel()
        {
        }

        protected override bool Validate()
        {
            return true;
        }
    }
}
