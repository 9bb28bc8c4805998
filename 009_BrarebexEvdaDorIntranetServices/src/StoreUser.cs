/*
 * Holds one stored user: an account name with a hash suffix, display name, mail addresses, name
 * and organization details, DeMail and filter settings, groups and numbered custom fields. The
 * constructor fixes the name, display name and addresses. Everything else is set afterwards, and
 * CustomFields is a fixed dictionary that is filled in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.Management.Addresses;
using Brarebex.EvdaDor.WebServices;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.IntranetServices
{
    public class StoreUser
    {
        public StoreUser([NotNull]string userName, string displayName, IEnumerable<EmailAddressInfo> addresses)
        {
            if (userName == null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            // The hash suffix comes from the whole userName, not from the WithMaxLength result.
            UserName = userName.WithMaxLength(64) + GetHashString(userName);
            DisplayName = displayName;
            Addresses = addresses.Execute();
            // Starts with no groups and an empty CustomFields dictionary, so both are non-null
            // until Groups is reassigned.
            Groups = Enumerable.Empty<string>();
            CustomFields = new Dictionary<int, string>();
        }

        private static string GetHashString(string input)
        {
            using (var algorithm = SHA1.Create())
            {
                // Takes the first 8 of SHA-1's 20 digest bytes as a ulong and formats it as
                // lowercase hex without padding, giving 1 to 16 characters; a value of 255, for
                // example, gives "ff".
                ulong hash = BitConverter.ToUInt64(algorithm.ComputeHash(Encoding.UTF8.GetBytes(input)),0);
                return hash.ToString("x");
            }
        }

        public string UserName { get; private set; }

        public string DisplayName { get; private set; }

        public IEnumerable<EmailAddressInfo> Addresses { get; private set; }

        public string Title { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }
        
        public string StateOrProvince { get; set; }

        public string Locality { get; set; }

        public string OrganizationName { get; set; }

        public string OrganizationalUnitName { get; set; }

        public DeMailPermissions DeMailPermissions { get; set; }
        public DeMailAddressRewritingConfigurationElement DeMailAddressRewriting { get; set; }
        public GroupAutoEnrollmentConfigurationElement AutoEnrollment { get; set; }

        public ContentFilterSetReference OutboundContentFilterSet { get; set; }

        public ContentFilterSetReference InboundContentFilterSet { get; set; }

        public IEnumerable<string> Groups { get; set; }

        public IDictionary<int, string> CustomFields { get; }

        public bool IsVipUser { get; set; }
    }
}
