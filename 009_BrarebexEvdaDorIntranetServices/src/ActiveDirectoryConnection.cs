using System;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Provides access to the Active Directory.
	/// </summary>
	[Serializable]
	public class ActiveDirectoryConnection : LdapDirectoryConnection
	{
		/// <summary>
		/// Gets or sets a value indicating whether to use the Windows authentication.
		/// </summary>
		/// <value><c>true</c> if the Windows authentication should be used; otherwise, <c>false</c>.</value>
		public bool UseIntegratedAuthentication { get; set; }

		/// <summary>
		/// Gets or sets the Active Directory protocol.
		/// </summary>
		/// <value>Either Ldap or GlobalCatalog.</value>
		public ActiveDirectoryConnectionProtocol Protocol { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use encryption from bind time. Using TLS encryption needs more time during bind time.
		/// </summary>
		/// <value><c>true</c> if TLS should be used; otherwise, <c>false</c>.</value>
		public bool UseTls { get; set; }
	}
}
