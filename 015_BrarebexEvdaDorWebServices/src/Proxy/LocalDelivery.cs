/*
 * Abstract base for local delivery modes. KnownType registers its direct and queued subclasses so
 * they can be serialized through this base type.
 */
using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	[KnownType(typeof(DirectLocalDelivery))]
	[KnownType(typeof(QueuedLocalDelivery))]
	public abstract class LocalDelivery
	{
		public bool IsOffice365TenantConfigured { get; set; }
	}
}
