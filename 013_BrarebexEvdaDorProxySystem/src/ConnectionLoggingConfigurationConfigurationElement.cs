using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the connectionLogging element of the proxy configuration: the logging of SMTP connections.
	/// </summary>
	public sealed class ConnectionLoggingConfigurationConfigurationElement : ConfigurationElement
	{
	}
}
