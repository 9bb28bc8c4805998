/*
 * Passes to its handlers the receive connector configuration that a listener event concerns. The
 * constructor throws on null, so handlers can read ReceiveConnectorConfiguration without checking
 * it.
 */
using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.MailRouting;

namespace Brarebex.EvdaDor.ProxySystem
{
    public class ListenerEventArgs : EventArgs
    {
        [NotNull]
        public ReceiveConnectorConfigurationElement ReceiveConnectorConfiguration { get; private set; }

        public ListenerEventArgs([NotNull] ReceiveConnectorConfigurationElement receiveConnectorConfiguration)
        {
            if (receiveConnectorConfiguration == null)
                throw new ArgumentNullException(nameof(receiveConnectorConfiguration));

            ReceiveConnectorConfiguration = receiveConnectorConfiguration;
        }
    }
}
