/*
 * Local delivery that sends through the smarthost settings it holds.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	public sealed class DirectLocalDelivery : LocalDelivery
	{
		public SmarthostDispatcherConfiguration Smarthost { get; set; }
	}
}
