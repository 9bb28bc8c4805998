/*
 * Checks that the role provider gives a mail address the User role and the name "admin" the
 * Administrator role, and how IsUserInRole answers for lower-case role names.
 */
using Portal.Code;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The portal's roles come from the user name alone.
    /// </summary>
    public class EnqsigRoleProviderTests
    {
        [Fact]
        public void MailAddressIsUserAndAnyOtherNameIsAdministrator()
        {
            var provider = new EnqsigRoleProvider();

            Assert.Equal(new[] { "User" }, provider.GetRolesForUser("anna@example.org"));
            Assert.True(provider.IsUserInRole("anna@example.org", "user"));
            Assert.Equal(new[] { "Administrator" }, provider.GetRolesForUser("admin"));
            // Although "admin" gets the Administrator role, asking for "administrator" in lower
            // case returns false, while "user" matched for the mail address.
            Assert.False(provider.IsUserInRole("admin", "administrator"));
        }
    }
}
