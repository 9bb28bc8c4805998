using System;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The security of the connections that mails to and from a domain are sent over.
    /// </summary>
    [Serializable]
    public class DomainTransportSecurityUpdateInfo
    {
        public string Domain { get; set; }

        public TransportSecurity TransportSecurity { get; set; }
    }
}
