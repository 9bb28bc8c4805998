using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The address the gateway sends its notifications from and administrative notifications to,
    /// for all domains or for one domain, see <see cref="AdministrativeAddresses"/>.
    /// </summary>
    [Serializable]
    public class AdministrativeAddressConfiguration
    {
        public EmailAddress Address { get; set; }

        /// <summary>
        /// Gets or sets the display name the notifications are sent with.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
