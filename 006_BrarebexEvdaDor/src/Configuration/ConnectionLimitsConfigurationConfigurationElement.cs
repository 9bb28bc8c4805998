using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// Represents the connectionLimits element of the proxy configuration: how many connections the
	/// gateway accepts and opens.
	/// </summary>
	public sealed class ConnectionLimitsConfigurationConfigurationElement : ConfigurationElement
	{
	}
}
