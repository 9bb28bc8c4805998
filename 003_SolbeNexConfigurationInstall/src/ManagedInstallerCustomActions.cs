/*
 * Each Windows Installer custom action entry point below names an install phase and runs it
 * through one shared path. Run builds an InstallerContext from the session, passes session, phase
 * and context to a new InstallerStateBag and calls Execute; any exception is logged and turned
 * into a Failure result.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace SolbeNex.Configuration.Install {
    ///<summary>
    /// The Windows Installer custom actions that run the managed installers of the assembly named
    /// by "_Assembly" in the CustomActionData, one entry point per install phase.
    ///</summary>
    public static class ManagedInstallerCustomActions {
        [CustomAction]
        public static ActionResult Install(Session session) { return Run(session, InstallPhase.Install); }

        [CustomAction]
        public static ActionResult Commit(Session session) { return Run(session, InstallPhase.Commit); }

        [CustomAction]
        public static ActionResult Rollback(Session session) { return Run(session, InstallPhase.Rollback); }

        [CustomAction]
        public static ActionResult Uninstall(Session session) { return Run(session, InstallPhase.Uninstall); }

        [CustomAction]
        public static ActionResult EvaluateRequiredInstallSteps(Session session) { return Run(session, InstallPhase.EvaluateRequiredInstallSteps); }

        private static ActionResult Run(Session session, InstallPhase phase) {
            // The context is created before the try so the catch can log through it; an exception
            // thrown by its own constructor is not caught here.
            InstallerContext context = new InstallerContext(session);
            try {
                new InstallerStateBag(session, phase, context).Execute();
                return ActionResult.Success;
            } catch(Exception ex) {
                context.LogMessage(ex.ToString());
                return ActionResult.Failure;
            }
        }
    }
}
