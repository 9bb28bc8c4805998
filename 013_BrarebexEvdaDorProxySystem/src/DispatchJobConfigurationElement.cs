using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the dispatchJobs element of the proxy configuration: the jobs that dispatch queued mails.
	/// </summary>
	public sealed class DispatchJobConfigurationElement : ConfigurationElement
	{
	}
}
