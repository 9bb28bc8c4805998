using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Where certificates are kept. (Smallest version the key stores need.)
	/// </summary>
	[Flags]
	public enum CertificateStoreLocations
	{
		CurrentUser = 1,

		LocalMachine = 2,

		/// <summary>
		/// The stores of the partners' public keys.
		/// </summary>
		ExternalPartners = 4,

		All = CurrentUser | LocalMachine | ExternalPartners
	}
}
