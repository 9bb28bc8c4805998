using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The criteria of a <see cref="CertificateLookupQuery"/>; they may be combined.
	/// </summary>
	[Flags]
	public enum CertificateLookupMode
	{
		None = 0,
		ByIssuerAndSerial = 1,
		ByIssuer = 2,
		BySubjectKeyIndentifier = 4
	}
}
