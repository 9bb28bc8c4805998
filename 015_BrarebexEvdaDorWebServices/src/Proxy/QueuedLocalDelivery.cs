/*
 * Local delivery that routes through a list of local send connectors.
 */
using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	public sealed class QueuedLocalDelivery : LocalDelivery
	{
		public IList<SendConnector> LocalSendConnectors { get; set; }
	}
}
