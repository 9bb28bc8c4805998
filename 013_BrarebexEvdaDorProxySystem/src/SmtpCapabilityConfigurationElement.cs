using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the smtpCapabilities element of the proxy configuration: the SMTP service extensions the gateway offers.
	/// </summary>
	public sealed class SmtpCapabilityConfigurationElement : ConfigurationElement
	{
	}
}
