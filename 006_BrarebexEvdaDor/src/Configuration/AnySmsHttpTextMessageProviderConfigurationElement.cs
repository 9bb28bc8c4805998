using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A profile of the AnySMS text message service.
	/// </summary>
	public sealed class AnySmsHttpTextMessageProviderConfigurationElement : HttpTextMessageProviderConfigurationElement
	{
		/// <summary>
		/// Gets or sets the number of the AnySMS gateway the messages are sent through.
		/// </summary>
		[ConfigurationProperty("gateway", DefaultValue = 0)]
		[IntegerValidator(MinValue = 0)]
		public int Gateway
		{
			get { return (int)this["gateway"]; }
			set { this["gateway"] = value; }
		}
	}
}
