using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The long-term archiving (LTANS) settings of an archive profile.
	/// </summary>
	public sealed class LtansArchivingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether the archived e-mails are also preserved for the long term.
		/// </summary>
		[ConfigurationProperty("isEnabled", DefaultValue = false)]
		public bool IsEnabled
		{
			get { return (bool)this["isEnabled"]; }
			set { this["isEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets the id of the ODBC connection of the long-term archive, or <c>null</c> if none is set.
		/// </summary>
		[ConfigurationProperty("odbcId")]
		[TypeConverter(typeof(NullableTypeConverter<int>))]
		public int? OdbcId
		{
			get { return (int?)this["odbcId"]; }
			set { this["odbcId"] = value; }
		}
	}
}
