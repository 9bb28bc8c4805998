using System;
using System.Configuration;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Theme;

/// <summary>
/// Holds the portal's template theme settings. Open reads the section and Create adds a new one,
/// both through an IConfigurationManager under the same section name.
/// </summary>
public sealed class WebPortalTemplateServiceConfigurationSection : ConfigurationSection
{
	#region Private Fields

	/// <summary>
	/// Open and Create both use this key, so a section added by Create is the one Open reads back;
	/// renaming it would hide sections stored under the old name.
	/// </summary>
	private const string ConfigurationSectionName = "portal.templateserviceconfiguration";

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets the theme.
	/// </summary>
	/// <value>
	/// The theme.
	/// </value>
	[ConfigurationProperty("theme")]
	public TemplateThemeConfigurationElement Theme => (TemplateThemeConfigurationElement)this["theme"];

	#endregion

	#region Public Static Methods

	/// <summary>
	/// Opens the configuration section from an <see cref="IConfigurationManager"/>
	/// </summary>
	/// <param name="configurationManager">the configuration manager to use</param>
	/// <returns>the configuration section</returns>
	/// <exception cref="ArgumentNullException">configurationManager</exception>
	public static WebPortalTemplateServiceConfigurationSection Open(IConfigurationManager configurationManager)
	{
		if (configurationManager == null)
		{
			throw new ArgumentNullException(nameof(configurationManager));
		}
		return configurationManager.GetSection<WebPortalTemplateServiceConfigurationSection>(ConfigurationSectionName);
	}

	/// <summary>
	/// Creates the configuration section from an <see cref="IConfigurationManager"/>
	/// </summary>
	/// <param name="configurationManager">the configuration manager to use</param>
	/// <returns>the configuration section</returns>
	/// <exception cref="ArgumentNullException">configurationManager</exception>
	public static WebPortalTemplateServiceConfigurationSection Create(IConfigurationManager configurationManager)
	{
		if (configurationManager == null)
		{
			throw new ArgumentNullException(nameof(configurationManager));
		}
		var configurationSection = new WebPortalTemplateServiceConfigurationSection();
		// The section is registered before it is returned, so settings the caller puts on it are
		// stored under this name.
		configurationManager.CreateSection(ConfigurationSectionName, configurationSection);

		return configurationSection;
	}

	#endregion
}
