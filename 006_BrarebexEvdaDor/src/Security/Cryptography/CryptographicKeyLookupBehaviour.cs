using System;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The external sources a recipient's keys are looked up in when none is stored.
	/// </summary>
	[Flags]
	public enum CryptographicKeyLookupBehaviour
	{
		Disabled = 0,

		/// <summary>
		/// The configured public LDAP directories.
		/// </summary>
		PublicLdapDirectories = 1,

		/// <summary>
		/// The OpenKeys directory.
		/// </summary>
		OpenKeys = 2
	}
}
