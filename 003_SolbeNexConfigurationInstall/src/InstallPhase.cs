/*
 * Chooses which installer step InstallerStateBag runs on every installer type.
 */
namespace SolbeNex.Configuration.Install {
    internal enum InstallPhase {
        Install,
        Commit,
        Rollback,
        Uninstall,
        EvaluateRequiredInstallSteps
    }
}
