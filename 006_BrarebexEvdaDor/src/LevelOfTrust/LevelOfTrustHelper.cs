using System;

namespace Brarebex.EvdaDor.LevelOfTrust
{
	public static class LevelOfTrustHelper
	{
		/// <summary>
		/// Decays the raw level by a factor of (1 - 0.1·gravity) for each whole day since
		/// <paramref name="validFrom"/>. Example: raw 100 with gravity 1 gives 81 after two days.
		/// </summary>
		public static int CalculateTrustLevel(int trustLevel, int gravity, DateTime validFrom)
		{
			var days = Math.Floor((Time.UtcNow() - validFrom).TotalDays);
			if (days <= 0)
			{
				return trustLevel;
			}

			var factor = Math.Max(0, 1 - 0.1 * gravity);
			return (int)(trustLevel * Math.Pow(factor, days));
		}
	}
}
