/*
 * Installer that upgrades the portal's configuration, installs its database as a child installer,
 * and stops the IIS application pool for the duration of the install. The steps in _Upgrades run
 * in list order, each only when it applies to PreviousVersion. They run once against the parsed
 * configuration and once against the raw file text. The pool is stopped before install and started
 * again on commit or rollback.
 */
using Brarebex.EvdaDor.Configuration.Deployment;

using InfiniTec;
using SolbeNex.Configuration.Install;
using JetBrains.Annotations;
using Microsoft.Web.Administration;

using Brarebex.EvdaDor.Portal;

using Portal.Code.Upgrades;
using Portal.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;


namespace Portal.Code
{
    [RunInstaller(true)]
    [UsedImplicitly]
    public class PortalInstaller : ConfigurationFileUpdateInstaller
	{
        /// <summary>
        /// Names of installer context parameters; Database is both the parameter key and the name
        /// given to the database installer.
        /// </summary>
        private static class Parameters
		{
			public const string Database = "Database";
		}

        /// <summary>
        /// The IIS application pool that is stopped and started around the install.
        /// </summary>
        private const string ApplicationPoolName = "enQsigPortal";

        private readonly IReadOnlyList<UpgradeConfiguration> _Upgrades;

		public PortalInstaller()
		{
			// Order matters: both upgrade methods apply these in this sequence, so a step may rely
			// on changes made by earlier ones.
			_Upgrades = new List<UpgradeConfiguration>
			{
				new UpgradeContentFilterEntryAttributes(this),
				new UpgradeContentFilterActions(this),
				new UpgradeContentFilterConditions(this),
				new UpgradeSmtpContentFilterActionType(this),
				new CreateDefaultContentFilterActions(this),
				new UpgradeContentFilterConditionContentTypesForLegacyOfficeDocumentWithMacros(this),
				new RemoveLegacyLicenseSectionUpgrade(this),
				new UpgradeContentFilterHandlingForPasswordProtectedArchives(this),
			};
		}

		protected override void UpgradeConfiguration()
		{
			foreach (UpgradeConfiguration upgrade in _Upgrades.Where(x => x.IsApplicable(PreviousVersion)))
			{
				upgrade.ExecuteUpgrade(ConfigurationManager);
			}
		}

		/// <summary>
		/// Text-level rewrite of the raw configuration file. For versions before 13.0 a misspelled
		/// namespace is corrected. Section types that moved out of the portal assembly are then
		/// repointed, and each applicable upgrade edits the text in turn. The final regex strips
		/// the .Common suffix from the assembly name and drops anything after the next comma inside
		/// the quotes. A type string with a version part therefore keeps only the type name and the
		/// shorter assembly name.
		/// </summary>
		protected override string UpgradeConfigurationRaw(string content)
		{
            if (PreviousVersion < new Version(13, 0))
            {
                content = content.Replace("Brarebex.EvdaDor.Licencing", "Brarebex.EvdaDor.Licensing");
            }

            content = content
                .Replace(@"Portal.Code.StorageServiceConfigurationSection, Portal", @"Brarebex.EvdaDor.Portal.StorageServiceConfigurationSection, Brarebex.EvdaDor.Portal.Common")
                .Replace(@"Portal.Controllers.IntraWebRoleConfigurationSection, Portal", @"Brarebex.EvdaDor.Portal.IntraWebRoleConfigurationSection, Brarebex.EvdaDor.Portal.Common");

			foreach (UpgradeConfiguration upgrade in _Upgrades.Where(x => x.IsApplicable(PreviousVersion)))
			{
				content = upgrade.ExecuteUpgradeRaw(content);
			}

			// This build compiles Brarebex.EvdaDor.Common into the assembly Brarebex.EvdaDor: section types named
			// with the old assembly (by earlier versions and by the upgrades above) are pointed at it.
			return Regex.Replace(content, @"(type=""[\w.]+, Brarebex\.EvdaDor)\.Common(,[^""]*)?""", "$1\"");
		}

		protected override void ScheduleChildInstallers()
		{
            // Connection details come from the Database install parameter, and the child runs as
            // part of this installer.
            DatabaseInstaller database = new DatabaseInstaller(new WebPortalDatabaseManager(), Context.Parameters[Parameters.Database], Parameters.Database);
            Installers.Add(database);
		}

        #region Iis

        /// <summary>
        /// Stops the pool before any install step runs; Commit and Rollback start it again.
        /// </summary>
        protected sealed override void OnBeforeInstall(IDictionary savedState)
        {
            ChangeIisApplicationPoolState(ObjectState.Stopped);
        }

        /// <summary>
        /// Starts the pool only after the base commit has finished.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            ChangeIisApplicationPoolState(ObjectState.Started);
        }

        /// <summary>
        /// Makes up to 11 attempts in all: the first plus 10 retries, each after a random pause of
        /// 200 to 499 ms. Only the named pool is touched, and only when its state differs from the
        /// target. Starting counts as Started and Stopping as Stopped. Once retries run out, any
        /// exception is swallowed and the method returns without changing the state.
        /// </summary>
        private static void ChangeIisApplicationPoolState(ObjectState targetState)
        {
            const int retryCount = 10;

            int retry = retryCount;
            Random random = new Random();

            InstallerContext.StartAction(
                "Configuring Application Pool",
                "Configuring Application Pool",
                "[1]");

            InstallerContext.LogMessage($"Changing application pool {ApplicationPoolName} state to {targetState}");

            while (true)
            {
                try
                {
                    using (ServerManager serverManager = new ServerManager())
                    {
                        IEnumerable<ApplicationPool> pools = from x in serverManager.ApplicationPools
                                                             where x.Name == ApplicationPoolName
                                                             where x.State != targetState
                                                             select x;

                        foreach (ApplicationPool applicationPool in pools)
                        {
                            switch (targetState)
                            {
                                case ObjectState.Starting:
                                case ObjectState.Started:
                                    applicationPool.Start();
                                    break;
                                case ObjectState.Stopping:
                                case ObjectState.Stopped:
                                    applicationPool.Stop();
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException(nameof(targetState), targetState, null);
                            }
                        }


                        // Committing and then breaking ends the loop after the first attempt that
                        // gets through without an exception.
                        serverManager.CommitChanges();

                        break;
                    }
                }
                catch when(retry > 0)
                {
                    Thread.Sleep(random.Next(200, 500));
                    --retry;
                }
                catch
                {
                    // we don't care 
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the pool again after the base rollback; a failure is logged instead of thrown so
        /// the rollback still completes.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            try
            {
                ChangeIisApplicationPoolState(ObjectState.Started);
            }
            catch(Exception ex)
            {
                InstallerContext.LogMessage("Failed to restart application pool. Error: {0}", ex.FormatMessage());
            }
        }
        #endregion Iis

    }
}
