/*
 * Dispatcher configuration that adds no settings; it only overrides ToString to return a fixed
 * label.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	public class DnsDispatcherConfiguration : SmtpDispatcherConfiguration
	{
		public override string ToString()
		{
			return "Direct delivery via DNS";
		}
	}
}
