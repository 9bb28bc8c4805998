using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Trust
{
    /// <summary>
    /// The level of trust between a local and an external mail address.
    /// </summary>
    [Serializable]
    public class PartnerAddressTrust
    {
        public EmailAddress LocalAddress { get; set; }

        public EmailAddress ExternalAddress { get; set; }

        public int TrustLevel { get; set; }

        /// <summary>
        /// Gets or sets the weight of a new rating against the existing level.
        /// </summary>
        public int Gravity { get; set; }

        /// <summary>
        /// Gets or sets the time from which the trust applies.
        /// </summary>
        public DateTime ValidFrom { get; set; }
    }
}
