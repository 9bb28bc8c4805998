using System.Collections.Generic;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The licence keys handed to the SecureBlackbox library; its callers take the first.
	/// </summary>
	public static class SecureBlackBox
	{
		/// <summary>
		/// One empty key: no key is made up here.
		/// </summary>
		public static readonly IReadOnlyList<string> LicenceKeys = new[] { string.Empty };
	}
}
