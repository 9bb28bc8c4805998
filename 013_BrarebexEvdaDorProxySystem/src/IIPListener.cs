using System;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A listener that accepts incoming connections on an IP end point.
	/// </summary>
	public interface IIPListener
	{
		/// <summary>
		/// Raised for every socket the listener accepts.
		/// </summary>
		event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablished;

		/// <summary>
		/// Raised when the listener is enabled or disabled.
		/// </summary>
		event EventHandler<ListenerEnabledChangedEventArgs> EnabledChanged;
	}
}
