using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The settings of the level of trust: the gateway rates its partners by the mails exchanged
	/// with them, and rules can take the rating into account.
	/// </summary>
	public class LevelOfTrustConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether the level of trust is calculated.
		/// </summary>
		[ConfigurationProperty("isEnabled", DefaultValue = false)]
		public bool IsEnabled
		{
			get { return (bool)this["isEnabled"]; }
			set { this["isEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether only mails of authenticated senders change the level of trust.
		/// </summary>
		[ConfigurationProperty("isSenderAuthenticationRequired", DefaultValue = true)]
		public bool IsSenderAuthenticationRequired
		{
			get { return (bool)this["isSenderAuthenticationRequired"]; }
			set { this["isSenderAuthenticationRequired"] = value; }
		}
	}
}
