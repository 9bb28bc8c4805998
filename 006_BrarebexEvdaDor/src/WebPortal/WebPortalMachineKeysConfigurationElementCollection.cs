using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The machine keys configured on the web roles, keyed by the id of the role.
    /// </summary>
    [ConfigurationCollection(typeof(WebPortalMachineKeyConfigurationElement), AddItemName = "machineKey")]
    [UsedImplicitly]
    public sealed class WebPortalMachineKeysConfigurationElementCollection : ConfigurationElementCollection<WebPortalMachineKeyConfigurationElement, string>
    {
        /// <inheritdoc />
        protected override object GetElementKey([NotNull] WebPortalMachineKeyConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.RoleId;
        }
    }
}
