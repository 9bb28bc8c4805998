using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A rule that removes a header field from the mails passing the gateway.
	/// </summary>
	public sealed class HeaderRemovalRuleConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the header field to remove.
		/// </summary>
		[ConfigurationProperty("headerName", IsRequired = true, IsKey = true)]
		public string HeaderName
		{
			get { return (string)this["headerName"]; }
			set { this["headerName"] = value; }
		}
	}
}
