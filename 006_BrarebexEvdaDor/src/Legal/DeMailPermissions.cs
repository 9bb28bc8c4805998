using System;

namespace Brarebex.EvdaDor.Legal
{
    /// <summary>
    /// The De-Mail operations a user or group may perform.
    /// </summary>
    [Flags]
    public enum DeMailPermissions
    {
        None = 0,

        /// <summary>
        /// The user may send De-Mails.
        /// </summary>
        Send = 1,

        /// <summary>
        /// The user may receive De-Mails.
        /// </summary>
        Receive = 2,

        SendAndReceive = Send | Receive
    }
}
