/*
 * Maps the application's LDAP authentication mode onto the AuthType used by
 * System.DirectoryServices.Protocols.
 */
using System.ComponentModel;
using System.DirectoryServices.Protocols;

namespace Brarebex.EvdaDor.IntranetServices
{
    public static class LdapAuthenticationModeExtension
    {
        public static AuthType ToAuthType(this LdapAuthenticationMode mode)
        {
            switch (mode)
            {
                case LdapAuthenticationMode.Anonymous:
                    return AuthType.Anonymous;
                case LdapAuthenticationMode.Basic:
                    return AuthType.Basic;
                // Any value other than Anonymous or Basic throws, including an integer cast to the
                // enum that names no member.
                default:
                    throw new InvalidEnumArgumentException(nameof(mode), (int)mode, typeof(LdapAuthenticationMode));
            }
        }
    }
}
