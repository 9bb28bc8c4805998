using System;
using System.Collections;
using System.Configuration.Install;

namespace SolbeNex.Configuration.Install {
    public class ManagedInstaller : Installer {
        private static IInstallerContext _InstallerContext;

        public static IInstallerContext InstallerContext {
            get { return _InstallerContext; }
            internal set { _InstallerContext = value; }
        }

        public virtual Int32 EvaluateNecessaryInstallSteps(IDictionary stateSaver) { return 0; }
    }
}
