using System;
using System.Collections;
using System.IO;

using Brarebex.Configuration;

using SolbeNex.Configuration.Install;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    /// <summary>
    /// An installer that runs its child installers and then upgrades a configuration file written
    /// by an earlier version. Parameters: <c>ConfigurationFile</c>, the path of the file, and
    /// <c>PreviousVersion</c>, the version installed before (empty on a first install, when no
    /// upgrade runs). A rollback puts the file's earlier text back.
    /// </summary>
    public abstract class ConfigurationFileUpdateInstaller : ManagedInstaller
    {
        private const string ConfigurationFileParameter = "ConfigurationFile";
        private const string PreviousVersionParameter = "PreviousVersion";
        private const string OriginalContentKey = "ConfigurationFileUpdateInstaller.OriginalContent";

        /// <summary>
        /// The version installed before, or null on a first install.
        /// </summary>
        protected Version PreviousVersion => Version.TryParse(Context.Parameters[PreviousVersionParameter], out Version version) ? version : null;

        /// <summary>
        /// The configuration file being upgraded; set while <see cref="UpgradeConfiguration"/> runs.
        /// </summary>
        protected IConfigurationManager ConfigurationManager { get; private set; }

        /// <summary>
        /// Adds the child installers (e.g. the database) before they are run.
        /// </summary>
        protected abstract void ScheduleChildInstallers();

        /// <summary>
        /// Upgrades the text of the configuration file and returns the new text.
        /// </summary>
        protected abstract string UpgradeConfigurationRaw(string content);

        /// <summary>
        /// Upgrades the sections of the configuration file, opened as <see cref="ConfigurationManager"/>.
        /// </summary>
        protected abstract void UpgradeConfiguration();

        public override void Install(IDictionary stateSaver)
        {
            ScheduleChildInstallers();

            base.Install(stateSaver);

            // Mono's Installer.Install runs neither OnBeforeInstall nor the child installers.
            if (Type.GetType("Mono.Runtime") != null)
            {
                OnBeforeInstall(stateSaver);
                foreach (System.Configuration.Install.Installer child in Installers)
                {
                    child.Install(stateSaver);
                }
            }

            string fileName = Context.Parameters[ConfigurationFileParameter];
            if (PreviousVersion == null || string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return;
            }

            string content = File.ReadAllText(fileName);
            stateSaver[OriginalContentKey] = content;
            File.WriteAllText(fileName, UpgradeConfigurationRaw(content));

            ConfigurationManager = new Brarebex.Configuration.ConfigurationManager(fileName, false, false);
            UpgradeConfiguration();
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            string fileName = Context.Parameters[ConfigurationFileParameter];
            if (savedState[OriginalContentKey] is string content && !string.IsNullOrEmpty(fileName))
            {
                File.WriteAllText(fileName, content);
            }
        }
    }
}
