using System;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Defines the signatures that the resolver implementation supports.
	/// </summary>
	[Flags]
	public enum DkimSignatures
	{
		/// <summary>
		/// No signatures defined.
		/// </summary>
		None = 0,

		/// <summary>
		/// The sha1 signature algorithm is supported.
		/// </summary>
		Sha1 = 0x1,

		/// <summary>
		/// The sha256 signature algorithm is supported.
		/// </summary>
		Sha256 = 0x2
	}
}
