using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a collection of additional mail field.
	/// </summary>
	[ConfigurationCollection(typeof(AdditionalMailFieldConfigurationElement), AddItemName = "field")]
	public class AdditionalMailFieldConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<AdditionalMailFieldConfigurationElement, string>
	{
		/// <summary>
		/// Gets the key of an additional mail field element.
		/// </summary>
		/// <param name="element">The additional mail field element.</param>
		/// <returns>The name of the field.</returns>
		protected override object GetElementKey([NotNull] AdditionalMailFieldConfigurationElement element)
		{
			// The element name is the key, so two fields with the same name collide within the
			// collection.
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}
			return element.Name;
		}
	}
}
