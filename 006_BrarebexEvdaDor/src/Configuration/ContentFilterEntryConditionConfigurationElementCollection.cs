using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The conditions of a content filter entry, keyed by their position in the entry.
	/// </summary>
	[ConfigurationCollection(typeof(ContentFilterEntryConditionConfigurationElement), AddItemName = "condition")]
	public sealed class ContentFilterEntryConditionConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ContentFilterEntryConditionConfigurationElement, int>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ContentFilterEntryConditionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Index;
		}
	}
}
