/*
 * Runs the managed installer classes of one assembly for a single install phase, inside the
 * AppDomain where this object lives. Execute reads the CustomActionData property. The _Assembly
 * key in it gives the assembly path, and the rest of the data becomes installer parameters.
 * Execute then loads the saved state through StateSaver and runs every enabled Installer type with
 * that state. Afterwards it saves the state, or deletes it after an uninstall. Because the object
 * derives from MarshalByRefObject, it can be created in another domain and driven through a proxy.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace SolbeNex.Configuration.Install {
    ///<summary>
    /// Provides a mechanism to invoke managed installer classes for different
    /// installation stages.
    ///</summary>
    internal class InstallerStateBag : MarshalByRefObject {
        private readonly InstallPhase _Phase;
        private readonly Session _Session;
        private InstallerContext _InstallerContext;

        #region Constructors
        public override Object InitializeLifetimeService() {
            return null; // This will not let the object die over remoting
        }

        public InstallerStateBag(Session session, InstallPhase phase, InstallerContext context) {
            _Session = session;
            _Phase = phase;
            _InstallerContext = context;
        }
        #endregion

        public void Execute() {
            InstallerContext context = _InstallerContext;
            // The static context must be set before any installer is created, so installer code
            // can reach the session through ManagedInstaller.InstallerContext while it runs.
            ManagedInstaller.InstallerContext = context;
            AppDomain domain = AppDomain.CurrentDomain;
            CustomActionData customActionData = GetCustomActionData();
            String assemblyFile = customActionData["_Assembly"];

            Trace.WriteLine(String.Format("Executing installer in AppDomain {0}", domain.Id));
            Trace.WriteLine(String.Format("Applicationbase is {0}", domain.SetupInformation.ApplicationBase));
            Trace.WriteLine(String.Format("Loading assembly {0}", assemblyFile));
            Assembly assembly = Assembly.LoadFrom(assemblyFile);
            try {
                // For Install this is always a new empty table; for other phases it is what an
                // earlier run saved next to the assembly.
                IDictionary stateSaver = StateSaver.Get(assemblyFile, _Phase);

                RunInstallers(assembly, stateSaver, context);

                // Commit and Rollback write the state back as well, so later phases see any
                // changes; Save skips the write when the table is empty.
                if(_Phase != InstallPhase.Uninstall) {
                    StateSaver.Save(stateSaver, assemblyFile);
                }
            } finally {
                // Runs in finally, so after an uninstall the state file is removed even if an
                // installer threw.
                if(_Phase == InstallPhase.Uninstall) {
                    StateSaver.Delete(assemblyFile);
                }
            }
        }

        private CustomActionData GetCustomActionData() {
            return new CustomActionData(_Session["CustomActionData"]);
        }

        private void RunInstallers(Assembly assembly, IDictionary stateSaver, InstallerContext context) {
            if(assembly == null) throw new ArgumentNullException("assembly");
            if(stateSaver == null) throw new ArgumentNullException("stateSaver");

            // All matching types share the one stateSaver table, so their keys live side by side
            // in a single state file.
            foreach(Type type in assembly.GetTypes()) {
                Trace.WriteLine(String.Format("Checking wheter type {0} is an enabled managed installer class...", type.FullName));

                if(!typeof(Installer).IsAssignableFrom(type)) continue;
                // Only types with RunInstaller(true) run; types without the attribute are skipped.
                if(!StateSaver.InstallerIsEnabled(type)) continue;

                // We can create the installer now
                Installer installer = (Installer)Activator.CreateInstance(type);
                try {
                    Trace.WriteLine(String.Format("Updating type context for phase {0}", _Phase));
                    context.UpdateTypeContext(_Phase, type.FullName);
                    Trace.WriteLine("Creating InstallContext");
                    // Each installer gets a fresh InstallContext whose parameters are the
                    // CustomActionData entries, re-read from the session, minus the _Assembly key.
                    installer.Context = new InstallContext();
                    Trace.WriteLine("Adding parameters");
                    foreach(var param in GetCustomActionData()) {
                        if(param.Key != "_Assembly") installer.Context.Parameters.Add(param.Key, param.Value);
                    }
                    Trace.WriteLine("Executing installer");
                    // The phase chooses the Installer method; in the evaluation phase, types that
                    // are not ManagedInstaller do nothing.
                    switch(_Phase) {
                        case InstallPhase.Install:
                            installer.Install(stateSaver);
                            break;

                        case InstallPhase.Commit:
                            installer.Commit(stateSaver);
                            break;

                        case InstallPhase.Rollback:
                            installer.Rollback(stateSaver);
                            break;

                        case InstallPhase.Uninstall:
                            installer.Uninstall(stateSaver);
                            break;

                        case InstallPhase.EvaluateRequiredInstallSteps:
                            RunEvaluation(installer, stateSaver, context);
                            break;
                    }
                } finally {
                    if(installer != null) installer.Dispose();
                }
            }
        }

        private void RunEvaluation(Installer installer, IDictionary stateSaver, InstallerContext context) {
            if(installer == null) throw new ArgumentNullException("installer");
            if(stateSaver == null) throw new ArgumentNullException("stateSaver");
            if(context == null) throw new ArgumentNullException("context");

            ManagedInstaller managed = installer as ManagedInstaller;
            // Plain System.Configuration.Install installers have no evaluation step and are
            // skipped silently.
            if(managed == null) return;
            Int32 flags = managed.EvaluateNecessaryInstallSteps(stateSaver);
            // The flags from EvaluateNecessaryInstallSteps go out as field 2 of a Progress record
            // whose first field is 3.
            _Session.Message(InstallMessage.Progress, context.CreateRecord(3, flags, 0, 0));
        }
    }
}
