using System.Configuration;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Provides an encapsulation of the settings for the level of trust in the intranet role.
	/// </summary>
	public class IntranetRoleLevelOfTrustConfigurationElement : LevelOfTrustConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value that indicates whether the required authentication option issue has been dismissed.
		/// </summary>
		[ConfigurationProperty("hasRequiredAuthenticationOptionIssueBeenDismissed", DefaultValue = false)]
		public bool HasRequiredAuthenticationOptionIssueBeenDismissed
		{
			// Defaults to false, so the issue is shown until it is explicitly dismissed.
			get { return (bool)this["hasRequiredAuthenticationOptionIssueBeenDismissed"]; }
			set { this["hasRequiredAuthenticationOptionIssueBeenDismissed"] = value; }
		}
	}
}
