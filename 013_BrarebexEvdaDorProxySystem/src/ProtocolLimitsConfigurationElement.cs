using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the protocolLimits element of the proxy configuration: the limits the SMTP protocol enforces on clients.
	/// </summary>
	public sealed class ProtocolLimitsConfigurationElement : ConfigurationElement
	{
	}
}
