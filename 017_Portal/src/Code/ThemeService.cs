/*
 * Supplies the theme from the template service configuration section, opening it once at
 * construction.
 */
using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.Text;

namespace Portal.Code
{
    /// <summary>
    /// The theme set in the portal's template service configuration.
    /// </summary>
    [UsedImplicitly]
    public sealed class ThemeService : IThemeService
    {
        private readonly WebPortalTemplateServiceConfigurationSection _Configuration;

        public ThemeService([NotNull] IConfigurationManager configurationManager)
        {
            // When the section is absent from the configuration, Create makes one, so Theme is
            // read from a section either way.
            _Configuration = WebPortalTemplateServiceConfigurationSection.Open(configurationManager) ?? WebPortalTemplateServiceConfigurationSection.Create(configurationManager);
        }

        public IThemeConfiguration Theme => _Configuration.Theme;
    }
}
