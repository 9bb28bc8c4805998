using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the dispatchInvalidMails element of the proxy configuration: how invalid mails are dispatched.
	/// </summary>
	public sealed class DispatchInvalidMailsConfigurationElement : ConfigurationElement
	{
	}
}
