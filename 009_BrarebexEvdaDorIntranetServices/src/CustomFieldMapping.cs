using System;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a custom field mapping between archive tables/fields und user-defined fields.
	/// </summary>
	[Serializable]
	public class CustomFieldMapping
	{
		/// <summary>
		/// Gets or sets the custom field name.
		/// </summary>
		/// <value>The name of the custom field.</value>
		public string CustomFieldName { get; set; }

		/// <summary>
		/// Gets or sets the store field.
		/// </summary>
		/// <value>The store field.</value>
		public string StoreField { get; set; }
	}
}
