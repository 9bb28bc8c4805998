/*
 * Base class for managed installers run by InstallerStateBag. It provides a static
 * IInstallerContext for talking to the session and an optional evaluation step. On Mono, where the
 * base Installer's phase methods do nothing, it raises the phase events itself and runs the child
 * installers itself. Each child gets its own state table, stored in the parent's state under a
 * reserved key so later phases can hand it back.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace SolbeNex.Configuration.Install {
    public class ManagedInstaller : Installer {
        /// <summary>
        /// Static, so every installer instance in the AppDomain sees the context set by
        /// InstallerStateBag.Execute.
        /// </summary>
        private static IInstallerContext _InstallerContext;

        public static IInstallerContext InstallerContext {
            get { return _InstallerContext; }
            internal set { _InstallerContext = value; }
        }

        /// <summary>
        /// Override to report flags for the EvaluateRequiredInstallSteps phase; the default reports
        /// 0.
        /// </summary>
        public virtual Int32 EvaluateNecessaryInstallSteps(IDictionary stateSaver) { return 0; }

        // Mono's Installer does nothing in Install, Commit, Rollback and Uninstall. There the steps of the
        // .NET Framework's Installer run here: the events, and each child installer with its own saved state.
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        private const string NestedStatesKey = "_reserved_nestedSavedStates";

        public override void Install(IDictionary stateSaver) {
            if (!IsMono) { base.Install(stateSaver); return; }
            OnBeforeInstall(stateSaver);
            var states = new IDictionary[Installers.Count];
            // The array is stored under the reserved key so the later Commit, Rollback or
            // Uninstall run, after the state file is reloaded, can give each child the table it
            // filled here.
            stateSaver[NestedStatesKey] = states;
            for (int i = 0; i < Installers.Count; i++) {
                states[i] = new Hashtable();
                Installers[i].Context = Context;
                Installers[i].Install(states[i]);
            }
            OnAfterInstall(stateSaver);
        }

        public override void Commit(IDictionary savedState) {
            if (!IsMono) { base.Commit(savedState); return; }
            OnCommitting(savedState);
            RunChildInstallers(savedState, false, (installer, state) => installer.Commit(state));
            OnCommitted(savedState);
        }

        public override void Rollback(IDictionary savedState) {
            if (!IsMono) { base.Rollback(savedState); return; }
            OnBeforeRollback(savedState);
            RunChildInstallers(savedState, true, (installer, state) => installer.Rollback(state));
            OnAfterRollback(savedState);
        }

        public override void Uninstall(IDictionary savedState) {
            if (!IsMono) { base.Uninstall(savedState); return; }
            OnBeforeUninstall(savedState);
            RunChildInstallers(savedState, true, (installer, state) => installer.Uninstall(state));
            OnAfterUninstall(savedState);
        }

        /// <summary>
        /// Child installers share this installer's Context; savedState may be null, and then every
        /// child gets an empty table.
        /// </summary>
        private void RunChildInstallers(IDictionary savedState, bool reverse, Action<Installer, IDictionary> step) {
            var states = savedState?[NestedStatesKey] as IDictionary[];
            for (int n = 0; n < Installers.Count; n++) {
                // In reverse order, with 3 children, n = 0, 1, 2 maps to i = 2, 1, 0, so Rollback
                // and Uninstall undo in the opposite order of Install.
                int i = reverse ? Installers.Count - 1 - n : n;
                Installers[i].Context = Context;
                // A child beyond the saved array, for example one added after install, gets a new
                // empty Hashtable instead of an error.
                step(Installers[i], states != null && i < states.Length ? states[i] : new Hashtable());
            }
        }
    }
}
