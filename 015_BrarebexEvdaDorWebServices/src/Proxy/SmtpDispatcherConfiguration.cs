/*
 * Abstract base for outbound SMTP dispatchers that inherits the transport security settings.
 * KnownType registers the smarthost and DNS variants for polymorphic serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	[KnownType(typeof(SmarthostDispatcherConfiguration))]
	[KnownType(typeof(DnsDispatcherConfiguration))]
	public abstract class SmtpDispatcherConfiguration : TransportSecurity
	{
	}
}
