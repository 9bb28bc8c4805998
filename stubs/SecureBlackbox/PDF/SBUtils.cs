// Replaces SecureBlackbox's SBUtils unit: only the licence key setter the callers use.
namespace SBUtils
{
	/// <summary>
	/// The unit's global functions.
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// The last key handed in; kept as given and checked nowhere.
		/// </summary>
		public static string LicenseKey { get; private set; }

		public static void SetLicenseKey(string licenseKey)
		{
			LicenseKey = licenseKey;
		}
	}
}
