/*
 * Carries the accepted socket and the listener that accepted it to the handlers of a connection
 * event. The constructor rejects a null socket or listener, so both properties start out non-null.
 */
using System;
using System.Net.Sockets;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
    public class ConnectionEstablishedEventArgs : EventArgs
    {
        public ConnectionEstablishedEventArgs(Socket socket, IIPListener listener)
        {
            if (socket == null)
                throw new ArgumentNullException(nameof(socket));
            if (listener == null)
                throw new ArgumentNullException(nameof(listener));

            Socket = socket;
            Listener = listener;
        }

        [NotNull]
        public IIPListener Listener { get; set; }

        [NotNull]
        public Socket Socket { get; private set; }
    }
}
