using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The settings of the inspection reports the gateway adds to the mails it validated.
	/// </summary>
	public sealed class InspectionReportConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether inspection reports are created.
		/// </summary>
		[ConfigurationProperty("isEnabled", DefaultValue = false)]
		public bool IsEnabled
		{
			get { return (bool)this["isEnabled"]; }
			set { this["isEnabled"] = value; }
		}
	}
}
