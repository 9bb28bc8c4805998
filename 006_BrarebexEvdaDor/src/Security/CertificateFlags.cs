using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Further conditions of an <see cref="X509CertificateFilter"/>.
	/// </summary>
	[Flags]
	public enum CertificateFlags
	{
		None = 0,

		/// <summary>
		/// Only certificates within their validity period are returned.
		/// </summary>
		Valid = 1,
		OnlyIfValid = Valid
	}
}
