using System;
using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the deliveryStatusMessageConfiguration element of the proxy configuration: the
	/// delivery status notifications sent for mails that could not be delivered. Kept so that
	/// existing configuration files still load.
	/// </summary>
	[Obsolete]
	public sealed class DeliveryStatusMessageConfigurationElement : ConfigurationElement
	{
	}
}
