using System;
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Number of days from the end of validity of a certificate. Configuration element for <see cref="AutoEnrollmentConfiguration"/>.
	/// </summary>
	public class AutoEnrollmentConfigurationElement : ExportableConfigurationElement
	{
		/// <summary>
		/// Gets or sets the automatic certificate renewal threshold.
		/// </summary>
		/// <value>Default: 28 days</value>
		[ConfigurationProperty("autoRenewalThreshold", DefaultValue = "28.00:00:00")]
		[TypeConverter(typeof(TimeSpanConverter))]
		public TimeSpan AutoRenewalThreshold => (TimeSpan)this["autoRenewalThreshold"];
	}
}
