/*
 * Keeps the configured custom field mappings as a configuration collection of map elements, each
 * identified by its integer custom field id rather than its store field.
 */
using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a collection of mappings.
	/// </summary>
	[ConfigurationCollection(typeof(CustomFieldMappingConfigurationElement), AddItemName = "map")]
	public class CustomFieldMappingConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<CustomFieldMappingConfigurationElement, int>
	{
		protected override object GetElementKey(CustomFieldMappingConfigurationElement element)
		{
			return element.CustomFieldId;
		}
	}
}
