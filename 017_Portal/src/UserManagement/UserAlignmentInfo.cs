using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.Net;

namespace Brarebex.EvdaDor.UserManagement
{
    /// <summary>
    /// A local user as the web portal knows it: its addresses and content filter sets.
    /// </summary>
    [Serializable]
    public sealed class UserAlignmentInfo
    {
        private UserAlignmentInfo(string userName, IEnumerable<EmailAddress> emailAddresses, string outboundContentFilterSet, string inboundContentFilterSet)
        {
            UserName = userName;
            EmailAddresses = emailAddresses.MaterializeIfRequired();
            OutboundContentFilterSet = outboundContentFilterSet;
            InboundContentFilterSet = inboundContentFilterSet;
        }

        public string UserName { get; }

        public IEnumerable<EmailAddress> EmailAddresses { get; }

        public string OutboundContentFilterSet { get; }

        public string InboundContentFilterSet { get; }

        public static UserAlignmentInfo Create(string userName, IEnumerable<EmailAddress> emailAddresses, string outboundContentFilterSet, string inboundContentFilterSet)
        {
            return new UserAlignmentInfo(userName, emailAddresses, outboundContentFilterSet, inboundContentFilterSet);
        }
    }
}
