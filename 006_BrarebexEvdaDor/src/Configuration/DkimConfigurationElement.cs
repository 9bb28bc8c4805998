using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The DKIM settings of a partner domain: whether its mails must carry a valid signature.
	/// </summary>
	public sealed class DkimConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("requireValidSignature", DefaultValue = false)]
		public bool RequireValidSignature
		{
			get { return (bool)this["requireValidSignature"]; }
			set { this["requireValidSignature"] = value; }
		}
	}
}
