using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// A configuration element collectioon that stores its configured roles.
    /// </summary>
    [UsedImplicitly]
    [ConfigurationCollection(typeof(IntraWebRoleConfigurationRoleConfigurationElement), AddItemName = "role")]
    public sealed class IntraWebRoleConfigurationRoleConfigurationElementCollection :
        ConfigurationElementCollection<IntraWebRoleConfigurationRoleConfigurationElement, String>
    {
        /// <summary>
        /// When overridden in a derived class, gets the element key for a specified configuration element when overridden in a derived class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        protected override object GetElementKey(IntraWebRoleConfigurationRoleConfigurationElement element)
        {
            // Elements are keyed by address, so two roles with the same address count as
            // duplicates in the collection.
            return element.Address;
        }
    }
}
