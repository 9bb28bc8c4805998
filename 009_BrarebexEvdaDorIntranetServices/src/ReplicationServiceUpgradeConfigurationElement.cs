/*
 * Holds one flag recording whether the full synchronization after an upgrade has been executed,
 * and it reads false until set.
 */
using System.Configuration;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
    [UsedImplicitly]
    public sealed class ReplicationServiceUpgradeConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("hasFullSynchronizationAfterUpgradeBeenExecuted", DefaultValue = false)]
        public bool HasFullSynchronizationAfterUpgradeBeenExecuted
        {
            get => (bool) base["hasFullSynchronizationAfterUpgradeBeenExecuted"];
            set => base["hasFullSynchronizationAfterUpgradeBeenExecuted"] = value;
        }
    }
}
