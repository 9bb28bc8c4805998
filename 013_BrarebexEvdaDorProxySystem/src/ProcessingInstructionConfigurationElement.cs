using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A processing instruction that can be attached to the mails passing the gateway.
	/// </summary>
	public sealed class ProcessingInstructionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the processing instruction.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}
	}
}
