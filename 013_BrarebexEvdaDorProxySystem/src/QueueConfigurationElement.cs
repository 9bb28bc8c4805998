using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the queueConfiguration element of the proxy configuration: the mail queues of the gateway.
	/// </summary>
	public sealed class QueueConfigurationElement : ConfigurationElement
	{
	}
}
