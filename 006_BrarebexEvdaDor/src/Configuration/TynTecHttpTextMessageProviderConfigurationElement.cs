namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A profile of the tyntec text message service.
	/// </summary>
	public sealed class TynTecHttpTextMessageProviderConfigurationElement : HttpTextMessageProviderConfigurationElement
	{
	}
}
