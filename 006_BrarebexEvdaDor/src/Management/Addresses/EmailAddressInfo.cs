using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Management.Addresses
{
    /// <summary>
    /// A mail address of a user, with the information whether it is the primary address of the user.
    /// </summary>
    [Serializable]
    public class EmailAddressInfo
    {
        public EmailAddressInfo(EmailAddress address, bool isPrimary)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            IsPrimary = isPrimary;
        }

        public EmailAddress Address { get; set; }

        public bool IsPrimary { get; set; }

        public override string ToString()
        {
            return IsPrimary ? Address + " (primary)" : Convert.ToString(Address);
        }
    }
}
