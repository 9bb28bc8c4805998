using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents an instance of the <see cref="CustomFieldMapping"/> class that can be stored in a configuration file.
	/// </summary>
	public class CustomFieldMappingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the identifier of the field.
		/// </summary>
		/// <value>The field identifier.</value>
		[ConfigurationProperty("customFieldId")]
		public int CustomFieldId
		{
			// The id is the collection key in CustomFieldMappingConfigurationElementCollection, so
			// duplicate ids collide.
			get { return (int)this["customFieldId"]; }
			set { this["customFieldId"] = value; }
		}

		/// <summary>
		/// Gets or sets the store field string.
		/// </summary>
		/// <value>The store field to use.</value>
		[ConfigurationProperty("storeField")]
		public string StoreField
		{
			get { return (string)this["storeField"]; }
			set { this["storeField"] = value; }
		}
	}
}
