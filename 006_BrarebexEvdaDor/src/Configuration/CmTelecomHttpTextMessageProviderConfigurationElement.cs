namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A profile of the CM Telecom text message service.
	/// </summary>
	public sealed class CmTelecomHttpTextMessageProviderConfigurationElement : HttpTextMessageProviderConfigurationElement
	{
	}
}
