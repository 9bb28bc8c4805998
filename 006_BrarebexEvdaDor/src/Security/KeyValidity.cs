using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The validity period a key must be in to pass a filter.
	/// </summary>
	public enum KeyValidity
	{
		All = 0,
		Valid,
		Expired,
		ExpiringNextWeek,
		ExpiringNextMonth,
		NotYetActive
	}

	/// <summary>
	/// Extension methods for <see cref="KeyValidity"/>.
	/// </summary>
	public static class KeyValidityExtension
	{
		/// <summary>
		/// Checks the validity period of a certificate against the validity, with the rules the PGP key filter applies.
		/// </summary>
		public static bool Matches(this KeyValidity validity, IX509CertificateInfo certificate)
		{
			DateTime now = Time.Now();
			DateTime notAfter = certificate.NotAfter.ToUniversalTime();
			DateTime notBefore = certificate.NotBefore.ToUniversalTime();
			now = now.ToUniversalTime();

			switch (validity)
			{
				case KeyValidity.Expired:
					return notAfter < now;
				case KeyValidity.ExpiringNextMonth:
					return notAfter >= now && notAfter <= now.AddMonths(1);
				case KeyValidity.ExpiringNextWeek:
					return notAfter >= now && notAfter <= now.AddDays(7);
				case KeyValidity.NotYetActive:
					return notBefore > now;
				case KeyValidity.Valid:
					return notBefore < now && notAfter > now;
				default:
					return true;
			}
		}
	}
}
