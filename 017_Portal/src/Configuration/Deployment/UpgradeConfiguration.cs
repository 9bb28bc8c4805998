using System;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    /// <summary>
    /// One step that brings a configuration file written by an earlier version up to date. The
    /// installer runs the raw step on the file's text first, then the step on the opened
    /// configuration.
    /// </summary>
    public abstract class UpgradeConfiguration
    {
        protected UpgradeConfiguration(ConfigurationFileUpdateInstaller installer)
        {
            Installer = installer;
        }

        /// <summary>
        /// The installer that runs this step.
        /// </summary>
        protected ConfigurationFileUpdateInstaller Installer { get; }

        /// <summary>
        /// Whether the step runs when upgrading from <paramref name="previousVersion"/>; by default always.
        /// </summary>
        public virtual bool IsApplicable(Version previousVersion) => true;

        /// <summary>
        /// Changes the text of the configuration file; by default returns it unchanged.
        /// </summary>
        public virtual string ExecuteUpgradeRaw(string content) => content;

        /// <summary>
        /// Changes the sections of the opened configuration; by default does nothing.
        /// </summary>
        public virtual void ExecuteUpgrade(IConfigurationManager configurationManager)
        {
        }
    }
}
