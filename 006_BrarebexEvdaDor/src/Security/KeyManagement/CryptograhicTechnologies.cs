using System;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The cryptographic technologies a mail can be signed or encrypted with. A combination names
	/// the technologies a party supports.
	/// </summary>
	/// <remarks>
	/// The mixed-case names are aliases with the same values.
	/// </remarks>
	[Flags]
	public enum CryptograhicTechnologies
	{
		/// <summary>
		/// No technology.
		/// </summary>
		None = 0,

		/// <summary>
		/// S/MIME (CMS, X.509 certificates).
		/// </summary>
		SMIME = 1,

		/// <summary>
		/// OpenPGP (PGP/MIME and inline PGP).
		/// </summary>
		PGP = 2,

		/// <summary>
		/// Same as <see cref="SMIME" />.
		/// </summary>
		Smime = SMIME,

		/// <summary>
		/// Same as <see cref="PGP" />.
		/// </summary>
		Pgp = PGP
	}
}
