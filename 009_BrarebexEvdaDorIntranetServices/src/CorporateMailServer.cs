using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A mail server of the company that may relay mails through the gateway.
    /// </summary>
    [Serializable]
    public class CorporateMailServer
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the address of the server, or a network in CIDR notation.
        /// </summary>
        public string Address { get; set; }
    }
}
