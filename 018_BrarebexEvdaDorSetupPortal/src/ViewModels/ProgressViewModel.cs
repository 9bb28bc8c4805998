/*
 * Mirrors bootstrapper engine events into bindable progress properties for the setup UI, and
 * subscribes every handler in the constructor. Cache events drive AcquirePackage and
 * AcquireProgress. Execute events drive ApplyingPackage, ApplyingProgress and ApplyingAction, with
 * package ids mapped to display names. The progress and MSI message handlers answer the engine
 * with Cancel or Ok from the root view model's IsCanceled flag, so a cancel confirmed in the UI
 * takes effect at the next callback. Planning events rebuild an order index of the packages that
 * will execute, and most handlers run under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Brarebex.EvdaDor.UI.ViewModels;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    public class ProgressViewModel : MailGatewayViewModelBase
    {
        private readonly RootViewModel _RootViewModel;
        /// <summary>
        /// Maps each package id planned for execution to its position in planning order, starting
        /// at 0, and is rebuilt on every plan.
        /// </summary>
        private readonly Dictionary<string, int> _ExecutingPackageOrderIndex;
        private readonly InstallationModel _Model;

        private int _AcquireProgress;

        private string _AcquirePackage;

        private int _ApplyingProgress;

        private string _ApplyingPackage;

        private string _ApplyingAction;
        /// <summary>
        /// Splits an ActionData message at its first colon followed by whitespace, and then at the
        /// next character followed by whitespace. For example, "12:00:01: InstallFiles. Copying new
        /// files" gives the Description "Copying new files". ExplicitCapture keeps only the named
        /// groups.
        /// </summary>
        private static readonly Regex _ActionDataRegex = new Regex("^(?<Time>.*?):\\s+?(?<ShortName>.*?).\\s+(?<Description>.*)$", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Guards the order index and serializes the property updates and cancel answers made by
        /// engine callbacks.
        /// </summary>
        private readonly object _Lock = new object();

        public ProgressViewModel(RootViewModel rootViewModel, [JetBrains.Annotations.NotNull] InstallationModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            _RootViewModel = rootViewModel;
            _Model = model;
            _ExecutingPackageOrderIndex = new Dictionary<string, int>();

            // Handlers are attached only here, so events raised before construction are never seen
            // by this instance.
            _Model.Bootstrapper.ExecuteMsiMessage += ExecuteMsiMessage;
            _Model.Bootstrapper.ExecuteProgress += ApplyExecuteProgress;
            _Model.Bootstrapper.ExecutePackageBegin += BootstrapperOnExecutePackageBegin;
            _Model.Bootstrapper.PlanBegin += PlanBegin;
            _Model.Bootstrapper.PlanPackageComplete += PlanPackageComplete;
            _Model.Bootstrapper.Progress += ApplyProgress;
            _Model.Bootstrapper.CacheAcquireProgress += CacheAcquireProgress;
            _Model.Bootstrapper.CacheComplete += CacheComplete;
            _Model.Bootstrapper.CachePackageBegin += BootstrapperOnCachePackageBegin;
        }

        /// <summary>
        /// Switches the shown package when its execution starts, and clears the previous package's
        /// action text so it does not linger.
        /// </summary>
        private void BootstrapperOnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            ApplyingPackage = TranslatePackageId(e.PackageId);
            ApplyingAction = null;
        }

        private void BootstrapperOnCachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            AcquirePackage = TranslatePackageId(e.PackageId);
        }

        public int AcquireProgress
        {
            get => _AcquireProgress;
            set => SetPropertyValue(() => AcquireProgress, value, ref _AcquireProgress);
        }

        public string AcquirePackage
        {
            get => _AcquirePackage;
            set => SetPropertyValue(() => AcquirePackage, value, ref _AcquirePackage);
        }

        public int ApplyingProgress
        {
            get => _ApplyingProgress;
            set => SetPropertyValue(() => ApplyingProgress, value, ref _ApplyingProgress);
        }

        public string ApplyingPackage
        {
            get => _ApplyingPackage;
            set => SetPropertyValue(() => ApplyingPackage, value, ref _ApplyingPackage);
        }

        public string ApplyingAction
        {
            get => _ApplyingAction;
            set => SetPropertyValue(() => ApplyingAction, value, ref _ApplyingAction);
        }

        /// <summary>
        /// Clearing the index lets a replan start again at 0 and avoids the duplicate key exception
        /// Add would throw for a package already seen.
        /// </summary>
        private void PlanBegin(object sender, PlanBeginEventArgs e)
        {
            lock (_Lock)
            {
                _ExecutingPackageOrderIndex.Clear();
            }
        }

        private void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            // Only packages with an execute action get an index, so skipped ones leave no gap. For
            // example, if A executes, B is None and C executes, then A=0 and C=1.
            if (e.Execute != ActionState.None)
            {
                lock (_Lock)
                {
                    _ExecutingPackageOrderIndex.Add(e.PackageId, _ExecutingPackageOrderIndex.Count);
                }
            }
        }

        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (_Lock)
            {
                // Each MSI message gets the cancel answer, whatever its type.
                e.Result = _RootViewModel.IsCanceled ? Result.Cancel : Result.Ok;

                if (e.MessageType == InstallMessage.ActionData)
                {
                    // When the message does not match the pattern, the Description group value is
                    // an empty string, so the action text is blanked.
                    var match = _ActionDataRegex.Match(e.Message);
                    ApplyingAction = match.Groups["Description"].Value;
                }
            }
        }

        private void ApplyProgress(object sender, ProgressEventArgs e)
        {
            lock (_Lock)
            {
                e.Result = _RootViewModel.IsCanceled ? Result.Cancel : Result.Ok;
            }
        }

        private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (_Lock)
            {
                // The cache progress handler also returns the cancel answer, so a cancel can stop
                // downloading as well as applying.
                AcquireProgress = e.OverallPercentage;
                e.Result = _RootViewModel.IsCanceled ? Result.Cancel : Result.Ok;
            }
        }

        private void CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            lock (_Lock)
            {
                // Forces the acquire bar to 100 when caching completes, whatever percentage was
                // last reported.
                AcquireProgress = 100;
            }
        }

        private void ApplyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (_Lock)
            {
                ApplyingProgress = e.OverallPercentage;
                // Refreshes the package label on every progress tick from e.PackageId.
                ApplyingPackage = TranslatePackageId(e.PackageId);

                // In embedded display mode, the per-package and overall percentages are also
                // forwarded to the parent bundle through the engine.
                if (_Model.Command.Display == Display.Embedded)
                {
                    _Model.Engine.SendEmbeddedProgress(e.ProgressPercentage, ApplyingProgress);
                }

                e.Result = _RootViewModel.IsCanceled ? Result.Cancel : Result.Ok;
            }
        }

        /// <summary>
        /// Maps known package ids to display names, and both SQL Express language ids share one
        /// name. Unknown ids pass through unchanged, so "Foo" stays "Foo".
        /// </summary>
        private static string TranslatePackageId(string packageId)
        {
            switch (packageId)
            {
                case "SQLEXPR_x64_ENU":
                case "SQLEXPR_x64_DEU":
                    return "Microsoft® SQL Server® 2012 Service Pack 1 (SP1) Express";
                case "PortalSetup":
                    return "EvdaDor Web portal";
                default:
                    return packageId;
            }
        }
    }
}
