/*
 * Holds content filter set elements added under a "set" tag and indexed by the set's Name.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The configured sets of content filters, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(ContentFilterSetConfigurationElement), AddItemName = "set")]
	public sealed class ContentFilterSetConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ContentFilterSetConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ContentFilterSetConfigurationElement element)
		{
			// A null element throws instead of producing a null key; the key is the name exactly
			// as written, unlike the domain collection, which uppercases it.
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
