using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the loopDetection element of the proxy configuration: the detection of duplicate mails and mail loops.
	/// </summary>
	public sealed class LoopDetectionConfigurationElement : ConfigurationElement
	{
	}
}
