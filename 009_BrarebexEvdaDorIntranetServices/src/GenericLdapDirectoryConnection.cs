/*
 * Adds an LDAP authentication mode and a port to the base directory connection.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
	public class GenericLdapDirectoryConnection : LdapDirectoryConnection
	{
		public LdapAuthenticationMode AuthenticationMode { get; set; }

		public int Port { get; set; }
	}
}
