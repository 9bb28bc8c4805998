namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// How far an imported key is trusted. (Smallest version the key stores need.)
	/// </summary>
	public enum KeyImportTrust
	{
		/// <summary>
		/// Found on the Internet.
		/// </summary>
		Internet,

		/// <summary>
		/// Imported or approved by an administrator.
		/// </summary>
		Trusted
	}
}
