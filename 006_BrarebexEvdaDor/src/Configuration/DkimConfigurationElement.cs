using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The DKIM settings of a partner domain, as <see cref="MailValidation.IPartnerSettingsService.TryGetDkimConfiguration"/>
	/// gives them. No caller reads a setting yet, so the element holds none.
	/// </summary>
	public sealed class DkimConfigurationElement : ConfigurationElement
	{
	}
}
