using System;
using System.Collections.Generic;

using Brarebex.Net;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A user that is maintained on the gateway and not imported from a directory.
    /// </summary>
    [Serializable]
    public class LocalUser
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        public string DisplayName { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public EmailAddress PrimaryMailAddress { get; set; }

        /// <summary>
        /// Gets or sets the other mail addresses of the user.
        /// </summary>
        public IList<EmailAddress> AdditionalMailAddresses { get; set; }

        public UserStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the names of the groups the user belongs to.
        /// </summary>
        public IList<string> Groups { get; set; }

        public ContentFilterSetReference InboundContentFilterSet { get; set; }

        public ContentFilterSetReference OutboundContentFilterSet { get; set; }

        public bool IsVipUser { get; set; }
    }
}
