using System;
using System.Linq;
using System.Web.Security;

namespace Portal.Code
{
    /// <summary>
    /// Questions about the users of the configured membership provider.
    /// </summary>
    public static class MembershipHelper
    {
        /// <summary>
        /// Whether a user of exactly this name exists, the names compared with <paramref name="comparison"/>.
        /// </summary>
        public static bool Exists(string userName, StringComparison comparison)
        {
            return Membership.FindUsersByName(userName)
                .Cast<MembershipUser>()
                .Any(user => string.Equals(user.UserName, userName, comparison));
        }
    }
}
