using System;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Defines an Active Directory import target.
	/// </summary>
	[Serializable]
	public class ActiveDirectoryUserImportConfiguration : LdapDirectoryUserImportConfiguration<ActiveDirectoryConnection>
	{
		/// <summary>
		/// Gets or sets a value indicating whether to import only primary mail addresses.
		/// </summary>
		/// <remarks>If set to <c>true</c>, only the primary mail addresses will be imported; otherwise, all mail addresses will be imported.</remarks>
		public bool ImportOnlyPrimaryMailAddresses { get; set; }

		/// <summary>
		/// Gets or sets the display name filter.
		/// </summary>
		/// <returns>The display name filter expression.</returns>
		public string DisplayNameFilter { get; set; }
	}
}
