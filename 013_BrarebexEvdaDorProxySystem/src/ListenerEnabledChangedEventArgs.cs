/*
 * Reports a listener's new enabled state to event handlers; the value is fixed at construction.
 */
using System;

namespace Brarebex.EvdaDor.ProxySystem
{
    public class ListenerEnabledChangedEventArgs : EventArgs
    {
        public bool Enabled { get; private set; }

        public ListenerEnabledChangedEventArgs(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
