namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A profile of the WhateverMobile text message service.
	/// </summary>
	public sealed class WhateverMobileTextMessageProviderConfigurationElement : HttpTextMessageProviderConfigurationElement
	{
	}
}
