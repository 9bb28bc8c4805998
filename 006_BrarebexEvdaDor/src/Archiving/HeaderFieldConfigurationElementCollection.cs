using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The additional mail header fields that are archived, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(HeaderFieldConfigurationElement), AddItemName = "field")]
	public sealed class HeaderFieldConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<HeaderFieldConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] HeaderFieldConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
