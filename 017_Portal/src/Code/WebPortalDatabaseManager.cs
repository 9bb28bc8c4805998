/*
 * Database manager for the web portal role: lists the versioned update scripts for the portal
 * database and names the property that records its current version.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using JetBrains.Annotations;

using Brarebex;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Data.Installer;

using Portal.Properties;

namespace Portal.Code
{
    // The global namespace Resources of the site's resource files would hide the class otherwise.
    using Resources = Portal.Properties.Resources;

    public class WebPortalDatabaseManager : DatabaseManager
    {
        protected override EvdaDorRoles Role => EvdaDorRoles.WebPortal;

        /// <summary>
        /// Each update pairs a version with a script from the project resources and needs power
        /// user rights. The list is in ascending version order; for example, 9.3 comes before
        /// 9.3.1, and 12.3.3 is last. Keeping that order means adding a new update at the end with
        /// a version above 12.3.3.
        /// </summary>
        protected override IEnumerable<Update> GetUpdates()
        {
            yield return new Update(new Version(8, 0), requirePowerUserRights: true, Resources.Update_8_0);
            yield return new Update(new Version(9, 2), requirePowerUserRights: true, Resources.Update_9_2);
            yield return new Update(new Version(9, 3), requirePowerUserRights: true, Resources.Update_9_3);
            yield return new Update(new Version(9, 3, 1), requirePowerUserRights: true, Resources.Update_9_3_1);
            yield return new Update(new Version(10, 1, 0), requirePowerUserRights: true, Resources.Update_10_1_0);
            yield return new Update(new Version(10, 2, 1), requirePowerUserRights: true, Resources.Update_10_2_1);
            yield return new Update(new Version(11, 1, 1), requirePowerUserRights: true, Resources.Update_11_1_1);
            yield return new Update(new Version(11, 1, 2), requirePowerUserRights: true, Resources.Update_11_1_2);
            yield return new Update(new Version(11, 1, 3), requirePowerUserRights: true, Resources.Update_11_1_3);
            yield return new Update(new Version(11, 2, 0), requirePowerUserRights: true, Resources.Update_11_2_0);
            yield return new Update(new Version(12, 3, 0), requirePowerUserRights: true, Resources.Update_12_3_0);
            yield return new Update(new Version(12, 3, 1), requirePowerUserRights: true, Resources.Update_12_3_1);
            yield return new Update(new Version(12, 3, 2), requirePowerUserRights: true, Resources.Update_12_3_2);
            yield return new Update(new Version(12, 3, 3), requirePowerUserRights: true, Resources.Update_12_3_3);
        }

        /// <summary>
        /// The returned name identifies the property holding the database's version; it is fixed
        /// and does not follow the role name.
        /// </summary>
        public override string VersionPropertyName
        {
            get
            {
                return "AddressSynchronizationDBVersion";
            }
        }
    }
}
