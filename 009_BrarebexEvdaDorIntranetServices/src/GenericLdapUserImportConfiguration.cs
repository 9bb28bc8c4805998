using System.Collections.Generic;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Defines a LDAP directory import target.
	/// </summary>
	public class GenericLdapUserImportConfiguration : LdapDirectoryUserImportConfiguration<GenericLdapDirectoryConnection>
	{
		/// <summary>
		/// Gets or sets the group objectClass.
		/// </summary>
		/// <value>The name of the group objectclass.</value>
		public string GroupObjectClass { get; set; }

		/// <summary>
		/// Gets or sets the additional mail fields to import into the synchronization service configuration.
		/// </summary>
		public IList<string> AdditionalMailFields { get; set; }

		/// <summary>
		/// Gets or sets the groups import search root.
		/// </summary>
		/// <value>The groups import search root.</value>
		public string GroupsSearchRoot { get; set; }
	}
}
