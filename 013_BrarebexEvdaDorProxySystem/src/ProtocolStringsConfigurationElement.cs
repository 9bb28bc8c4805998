using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the strings element of the proxy configuration: the texts used in protocol and status messages.
	/// </summary>
	public sealed class ProtocolStringsConfigurationElement : ConfigurationElement
	{
	}
}
