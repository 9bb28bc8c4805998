/*
 * Finds this role's Web Portal section by one fixed name, and can create that section when it is
 * missing. The settings themselves come from the inherited section type. Open and Create both
 * reject a null configuration manager before using it.
 */
using System;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The Web Portal settings as the portal roles keep them in WebPortal.config.
    /// </summary>
    public sealed class WebPortalRoleConfigurationSection : WebPortalConfigurationSection
    {
        private const string ConfigurationSectionName = "brarebex.evdador.webportal";

        public static WebPortalRoleConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<WebPortalRoleConfigurationSection>(ConfigurationSectionName);
        }

        public static WebPortalRoleConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new WebPortalRoleConfigurationSection();
            // Registering the new section under the shared name is what lets a later Open find it.
            configurationManager.CreateSection(ConfigurationSectionName, section);
            return section;
        }
    }
}
